/*
 * Reads AppInsightsSamplingSettings from options and, when Percentage lies from 0 to 100, rebuilds
 * the default telemetry sink's processor chain with fixed-rate sampling at that percentage. When
 * excluded categories or a minimum severity are given, ExtendedSamplingTelemetryProcessor is
 * placed ahead of sampling to mark matching items for keeping. A null or out-of-range Percentage
 * leaves telemetry untouched.
 */
using Oblatix.ManicTime.Shared;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Oblatix.ManicTime.Server.AppInsights;

public static class AppInsightsConfigurationExtensions
{
    public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
    {
        var settings = app.ApplicationServices.GetService<IOptions<AppInsightsSamplingSettings>>()!.Value;

        // Null fails this pattern, as does 150 or -1, so sampling stays off.
        if (settings.Percentage is >= 0 and <= 100)
        {
            var configuration = app.ApplicationServices.GetService<TelemetryConfiguration>()!;

            var builder = configuration.DefaultTelemetrySink.TelemetryProcessorChainBuilder;

            if (settings.ExcludedCategories != null ||
                settings.ExcludedMinSeverityLevel != null)
            {
                // Added before UseSampling so it sees each item before the sampler does.
                builder.Use(next => new ExtendedSamplingTelemetryProcessor(next, settings.ExcludedCategories, settings.ExcludedMinSeverityLevel));
            }
            
            // For example ["Request","Dependency"] becomes "Request,Dependency"; null excludes no
            // types.
            var excludedTypes = settings.ExcludedTypes == null ? null : string.Join(",", settings.ExcludedTypes);
                
            builder.UseSampling(settings.Percentage!.Value, excludedTypes);

            // Build installs the chain; without it the Use calls above take no effect.
            builder.Build();

            var logger = app.ApplicationServices.GetService<ILoggerFactory>()!.CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName!);
            // Logged only when sampling is set up.
            logger.LogInformation("Sampling enabled: " + settings.ToJson());
        }

        return app;
    }
}
