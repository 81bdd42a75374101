namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;

/// <summary>
/// Either day's categories may be null, apart from an empty array.
/// </summary>
public record PersonalReportDayCategoriesComparison(PersonalReportIntervalCategory[]? Today, PersonalReportIntervalCategory[]? PreviousWorkDay);
