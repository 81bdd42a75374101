namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;

/// <summary>
/// The reported day beside the previous work day; either is null when it has no summary.
/// </summary>
public record PersonalReportDailyComparison(PersonalReportDailyComparisonDay? Today, PersonalReportDailyComparisonDay? PreviousWorkDay);
