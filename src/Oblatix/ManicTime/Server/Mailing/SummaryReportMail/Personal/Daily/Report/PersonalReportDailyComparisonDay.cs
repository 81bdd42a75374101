using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;

/// <summary>
/// ArrivedLate and LeftEarly can be null as well as true or false.
/// </summary>
public record PersonalReportDailyComparisonDay(
    TimeSpanSeconds Overtime,
    TimeSpanSeconds TimeAtWork,
    TimeSpanSeconds ActiveTime,
    TimeOnlyMinutes Started,
    bool? ArrivedLate,
    TimeOnlyMinutes Ended,
    bool? LeftEarly,
    string? MostProductiveBetween,
    int? RemotePercentage);
