using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Server.Web;

/// <summary>
/// The ASP.NET Core host of the server. Its services are a child scope of the server's Autofac
/// container, so controllers get every registration. The startup services start once it runs.
/// </summary>
public class WebHost(IContainer container, ServerStartupArguments startupArguments, StartupServiceController startupServiceController) : IWebHost, IDisposable
{
    private IHost? _host;

    public string? Url { get; private set; }

    /// <summary>
    /// Must run before Start. TStartup is created with the container and the assemblies, so it
    /// needs a public constructor taking those two.
    /// </summary>
    public void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class
    {
        // The file writer is added to both the container's and the host's logging.
        container.Resolve<ILoggerFactory>().AddProvider(fileLoggerWriter);
        _host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
            .UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(container))
            .ConfigureLogging(logging => logging.AddProvider(fileLoggerWriter))
            .ConfigureWebHostDefaults(web => web
                .UseUrls(startupArguments.Url)
                .UseStartup(_ => (TStartup)Activator.CreateInstance(typeof(TStartup), container, additionalControllerAssemblies)!))
            .Build();
    }

    /// <summary>
    /// Blocks until the host listens and every startup service has started. Url is the first
    /// address the server bound.
    /// </summary>
    public bool Start()
    {
        _host!.Start();
        Url = _host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        // Startup services start only after the server listens, so requests can arrive before they
        // finish.
        startupServiceController.StartAllServicesAsync(CancellationToken.None).GetAwaiter().GetResult();
        return true;
    }

    public void Stop(string reason)
    {
        ApplicationLog.WriteInfo("Stopping server (" + reason + ")...");
        // Before Initialize, this only logs.
        _host?.StopAsync().GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        _host?.Dispose();
    }
}
