using System.Reflection;
using Autofac;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Server.Ui;
using Oblatix.ManicTime.Server.Web;

/// <summary>
/// The ASP.NET Core startup of the server; the web host hands it the server's container and the
/// additional controller assemblies.
/// </summary>
internal class Startup(IContainer container, Assembly[] additionalControllerAssemblies)
{
    public void ConfigureServices(IServiceCollection services)
    {
        var mvc = services.AddControllers(options => options.Filters.Add<ExceptionStatusCodeFilter>()).AddNewtonsoftJson();
        foreach (var assembly in additionalControllerAssemblies)
        {
            mvc.AddApplicationPart(assembly);
        }

        services.AddAuthentication(ManicTimeAuthenticationModule.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, ManicTimeAuthenticationModule>(ManicTimeAuthenticationModule.SchemeName, null);
        services.AddAuthorization(options => options.DefaultPolicy =
            new AuthorizationPolicyBuilder(ManicTimeAuthenticationModule.SchemeName).RequireAuthenticatedUser().Build());
        services.AddAutofacKeyRepository(container);
        // Adaptive sampling stays off: the sampling is the one that ConfigureAppInsights sets up.
        services.AddApplicationInsightsTelemetry(options => options.EnableAdaptiveSampling = false);
        services.AddOptions<AppInsightsSamplingSettings>().BindConfiguration("AppInsightsSampling");
    }

    public void Configure(IApplicationBuilder app)
    {
        app.UseRouting();
        app.UseUi();
        app.UseAuthorization();
        app.UseEndpoints(endpoints => endpoints.MapControllers());
        app.ConfigureAppInsights();
    }
}
