/*
 * Forwards every telemetry item to the next processor, first setting SamplingPercentage to 100 on
 * items that support sampling and match an exclusion. An item matches when it is a trace at or
 * above the configured minimum severity, or carries a CategoryName property starting with one of
 * the configured prefixes. A null minimum severity, or a null or empty category list, turns that
 * test off.
 */
using System;
using System.Linq;
using Oblatix.ManicTime.Shared.Helpers;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Oblatix.ManicTime.Server.AppInsights;

public class ExtendedSamplingTelemetryProcessor : ITelemetryProcessor
{
    private readonly ITelemetryProcessor _next;
    private readonly string[] _excludedCategories;
    private readonly SeverityLevel? _excludedMinSeverityLevel;

    public ExtendedSamplingTelemetryProcessor(ITelemetryProcessor next, string[] excludedCategories, SeverityLevel? excludedMinSeverityLevel)
    {
        // The next processor is required; null throws.
        _next = next ?? throw new ArgumentNullException(nameof(next));
        _excludedCategories = excludedCategories;
        _excludedMinSeverityLevel = excludedMinSeverityLevel;
    }

    public void Process(ITelemetry telemetry)
    {
        // skip sampling if is excluded
        if (telemetry is ISupportSampling s)
        {
            if (IsExcludedSeverityLevel(telemetry) || IsExcludedCategory(telemetry))
            {
                // keep this telemetry by setting its sampling percentage to 100
                s.SamplingPercentage = 100;
            }
        }
        
        _next.Process(telemetry);
    }
    
    private bool IsExcludedSeverityLevel(ITelemetry telemetry)
    {
        // With a minimum of Warning, Warning, Error and Critical traces match, Information does
        // not; a trace with no severity never matches.
        if (_excludedMinSeverityLevel != null && 
            telemetry is TraceTelemetry t &&
            t.SeverityLevel >= _excludedMinSeverityLevel)
        {
            return true;
        }
        
        return false;
    }
    
    private bool IsExcludedCategory(ITelemetry telemetry)
    {
        // Items with no CategoryName or a blank one are never treated as excluded.
        if (_excludedCategories?.Any() == true &&
            telemetry is ISupportProperties s &&
            s.Properties.TryGetValue("CategoryName", out var categoryName) &&
            !string.IsNullOrWhiteSpace(categoryName))
        {
            // Case-insensitive prefix match: "Microsoft" matches "microsoft.aspnetcore.hosting".
            return _excludedCategories.Any(c => categoryName.StartsWith(c, StringComparison.OrdinalIgnoreCase));
        }

        return false;
    }
}
