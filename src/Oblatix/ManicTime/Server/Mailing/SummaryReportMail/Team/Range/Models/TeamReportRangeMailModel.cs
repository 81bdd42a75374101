namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Range.Models;

/// <summary>
/// The content of a team's range report mail.
/// </summary>
public record TeamReportRangeMailModel(TeamReportMailRangeComparisonModel Comparison);
