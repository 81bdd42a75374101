namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;

/// <summary>
/// A user's overtime in a date range, and the share of the work time that was active.
/// </summary>
public record PersonalDayWorkSummaryReportComparisonRange(TimeSpan Overtime, int ActivePct);
