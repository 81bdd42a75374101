using Oblatix.ManicTime.Server.Mailing.Settings;
using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing.EmailReport;

/// <summary>
/// The send state of a report migrated from the legacy settings, which kept local send times and
/// the work-week and previous-month periods as well. It is read as the EmailReportStateSettings it
/// derives from: a period's last send (local times are in the server's zone, the zone reports use
/// while general.timeZone is unset) is its last scheduled and last sent time.
/// </summary>
public record EmailReportStateWithLegacySettings(
    string Id,
    DateTime? DailyLastSentLocalTime,
    DateTime? WeeklyLastSentLocalTime,
    DateTime? WorkWeekLastSentLocalTime,
    DateTime? MonthlyLastSentLocalTime,
    DateTime? PreviousMonthLastSentLocalTime,
    DateTime? YearlyLastSentLocalTime,
    DateTimeSeconds? DailyLastSentUtcTime,
    DateTimeSeconds? WeeklyLastSentUtcTime,
    DateTimeSeconds? WorkWeekLastSentUtcTime,
    DateTimeSeconds? MonthlyLastSentUtcTime,
    DateTimeSeconds? PreviousMonthLastSentUtcTime,
    DateTimeSeconds? YearlyLastSentUtcTime,
    DateTime? UpdatedLocalTime,
    DateTimeSeconds? UpdatedUtcTime)
    : EmailReportStateSettings(
        Id,
        DailyLastSentUtcTime ?? (DateTimeSeconds?)DailyLastSentLocalTime,
        DailyLastSentUtcTime ?? (DateTimeSeconds?)DailyLastSentLocalTime,
        WeeklyLastSentUtcTime ?? (DateTimeSeconds?)WeeklyLastSentLocalTime,
        WeeklyLastSentUtcTime ?? (DateTimeSeconds?)WeeklyLastSentLocalTime,
        MonthlyLastSentUtcTime ?? (DateTimeSeconds?)MonthlyLastSentLocalTime,
        MonthlyLastSentUtcTime ?? (DateTimeSeconds?)MonthlyLastSentLocalTime,
        YearlyLastSentUtcTime ?? (DateTimeSeconds?)YearlyLastSentLocalTime,
        YearlyLastSentUtcTime ?? (DateTimeSeconds?)YearlyLastSentLocalTime);
