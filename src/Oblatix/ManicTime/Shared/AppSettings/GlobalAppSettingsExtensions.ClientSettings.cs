using Oblatix.ManicTime.Server.ClientSettings;

namespace Oblatix.ManicTime.Shared.AppSettings;

public static partial class GlobalAppSettingsExtensions
{
    /// <summary>
    /// Reads and writes the whole clientSettings object under one key.
    /// </summary>
    public static ClientSettings GetClientSettings(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<ClientSettings>("clientSettings")!;

    public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettings clientSettings) => updater.Set("clientSettings", clientSettings);
}
