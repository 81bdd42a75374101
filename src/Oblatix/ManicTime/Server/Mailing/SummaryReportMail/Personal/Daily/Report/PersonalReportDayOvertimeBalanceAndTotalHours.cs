using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;

/// <summary>
/// IsExpectedWorkTimeDefined travels with the figures; nothing here checks them against it.
/// </summary>
public record PersonalReportDayOvertimeBalanceAndTotalHours(
    TimeSpanSeconds WeekOvertime,
    TimeSpanSeconds MonthOvertime,
    TimeSpanSeconds WeekWorkTime,
    TimeSpanSeconds MonthWorkTime,
    bool IsExpectedWorkTimeDefined);
