using Oblatix.ManicTime.Server.Workplaces;

namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;

/// <summary>
/// Workplace may be null, so readers must handle a missing share.
/// </summary>
public record PersonalWorkplaceReportComparisonRange(WorkplaceShare? Workplace);
