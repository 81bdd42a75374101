/*
 * Options for telemetry sampling: rate, plus types, log categories and trace severity exempt from
 * it.
 */
using Microsoft.ApplicationInsights.DataContracts;

namespace Oblatix.ManicTime.Server.AppInsights;

public class AppInsightsSamplingSettings
{
    public double? Percentage { get; set; }
    public string[] ExcludedTypes { get; set; }
    public string[] ExcludedCategories { get; set; }
    public SeverityLevel? ExcludedMinSeverityLevel { get; set; }
}
