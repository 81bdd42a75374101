using System.Net;
using System.Text;
using Autofac;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Server.Tests;

/// <summary>
/// Covers request handling and shutdown, telemetry sampling configuration and data-protection key
/// storage.
/// </summary>
public class ServerStartTests
{
    [Fact]
    public async Task StartedServerRefusesUiRequestsItCannotTakeAndStops()
    {
        // Not in a using block: the server is disposed mid-test to check that it stops.
        var server = new TestServer();
        using (var client = server.Client())
        {
            var response = await client.PostAsync("ui-api/requests/NoSuchRequest", new StringContent("{}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);

            // A known request whose body does not fit its type answers 400, while an unknown
            // request answers 404.
            var notFitting = await client.PostAsync("ui-api/requests/GetMailReportRequest", new StringContent("{\"mailReportId\": 5}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, notFitting.StatusCode);
        }

        server.Dispose();
        using var afterStop = server.Client();
        // After disposal nothing listens, so the request fails to connect.
        await Assert.ThrowsAsync<HttpRequestException>(() => afterStop.GetAsync("ui-api/requests/NoSuchRequest"));
    }

    [Fact]
    public void ConfiguredSamplingRunsAfterTheExtendedProcessorWithNoAdaptiveSampling()
    {
        // 25% installs a fixed sampler directly after the extended processor, and adaptive
        // sampling is never used. 150 is out of range and installs no sampling at all.
        var sampled = ProcessorChainOfServerStartedWith("25");
        Assert.DoesNotContain(sampled, p => p is AdaptiveSamplingTelemetryProcessor);
        var extended = sampled.FindIndex(p => p is ExtendedSamplingTelemetryProcessor);
        Assert.True(extended >= 0);
        var sampling = Assert.IsType<SamplingTelemetryProcessor>(sampled[extended + 1]);
        Assert.Equal(25, sampling.SamplingPercentage);

        var unsampled = ProcessorChainOfServerStartedWith("150");
        Assert.DoesNotContain(unsampled, p => p is AdaptiveSamplingTelemetryProcessor or SamplingTelemetryProcessor or ExtendedSamplingTelemetryProcessor);
    }

    private static List<ITelemetryProcessor> ProcessorChainOfServerStartedWith(string percentage)
    {
        // Read when the host is built. A double underscore maps to the configuration section
        // separator. Both are reset in finally so later tests start without them.
        Environment.SetEnvironmentVariable("AppInsightsSampling__Percentage", percentage);
        Environment.SetEnvironmentVariable("AppInsightsSampling__ExcludedCategories__0", "App");
        try
        {
            using var server = new TestServer();
            // Reaches the built host to read the telemetry configuration it holds.
            var host = (IHost)typeof(WebHost).GetField("_host", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
                .GetValue(server.Services.GetRequiredService<IWebHost>())!;
            return host.Services.GetRequiredService<TelemetryConfiguration>().DefaultTelemetrySink.TelemetryProcessors.ToList();
        }
        finally
        {
            Environment.SetEnvironmentVariable("AppInsightsSampling__Percentage", null);
            Environment.SetEnvironmentVariable("AppInsightsSampling__ExcludedCategories__0", null);
        }
    }

    [Fact]
    public void DataProtectionKeysAreStoredEncryptedAndReadByANewContainer()
    {
        // A fresh directory per run, so no keys are left over.
        var dataDir = Path.Combine(Path.GetTempPath(), "server-tests", Guid.NewGuid().ToString("N"));
        var protectedPayload = CreateProtector(dataDir).Protect("payload");

        var keyFile = Assert.Single(Directory.GetFiles(Path.Combine(dataDir, "data-protection")));
        // The key file holds no raw key XML; only decrypting it yields the key element.
        Assert.DoesNotContain("<key", File.ReadAllText(keyFile));
        Assert.Equal("key", KeyMaterialStore.Decrypt(File.ReadAllBytes(keyFile)).Name.LocalName);

        // A second container over the same directory finds the key, so the earlier payload
        // unprotects.
        Assert.Equal("payload", CreateProtector(dataDir).Unprotect(protectedPayload));
    }

    private static IDataProtector CreateProtector(string dataDir)
    {
        TestServer.UseTestKeyMaterial();
        var container = (IContainer)((Autofac.Extensions.DependencyInjection.AutofacServiceProvider)AutofacConfiguratorFactory
            .Create(new GlobalAppSettings(dataDir), new ServerStartupArguments { DataDir = dataDir }).Configure()).LifetimeScope;
        var services = new ServiceCollection();
        services.AddAutofacKeyRepository(container);
        return services.BuildServiceProvider().GetRequiredService<IDataProtectionProvider>().CreateProtector("test");
    }
}
