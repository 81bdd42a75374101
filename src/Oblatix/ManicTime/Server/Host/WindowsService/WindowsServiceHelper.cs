using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Host.WindowsService;

/// <summary>
/// The Windows service's name, from the settings.
/// </summary>
public static class WindowsServiceHelper
{
    public static string ServiceName { get; private set; } = "";

    public static void Initialize(GlobalAppSettings appSettings)
    {
        ServiceName = appSettings.GetSnapshot().Get<string>("environment.serviceName")!;
    }
}
