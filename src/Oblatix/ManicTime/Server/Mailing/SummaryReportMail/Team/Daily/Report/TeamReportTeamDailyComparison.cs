using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// The team's reported day beside its previous work day (null when there is none).
/// </summary>
public record TeamReportTeamDailyComparison(TeamPeriodSummary Today, TeamPeriodSummary? PreviousWorkDay);
