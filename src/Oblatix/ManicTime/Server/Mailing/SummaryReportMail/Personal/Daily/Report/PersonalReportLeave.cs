namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;

/// <summary>
/// Name holds the summary's leave text, taken only where leave is set.
/// </summary>
public record PersonalReportLeave(DateOnly Date, string Name);
