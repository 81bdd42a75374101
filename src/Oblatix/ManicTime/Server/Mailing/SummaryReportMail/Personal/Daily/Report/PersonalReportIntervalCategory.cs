namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;

/// <summary>
/// A category's share of a day, in percent, with its chart color.
/// </summary>
public record PersonalReportIntervalCategory(string Name, string Color, int Percent);
