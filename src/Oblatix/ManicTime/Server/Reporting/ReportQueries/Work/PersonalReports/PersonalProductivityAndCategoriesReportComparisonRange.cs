namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;

/// <summary>
/// ProductivityPct is a whole percent; MostProductive may be null.
/// </summary>
public record PersonalProductivityAndCategoriesReportComparisonRange(int ProductivityPct, string? MostProductive);
