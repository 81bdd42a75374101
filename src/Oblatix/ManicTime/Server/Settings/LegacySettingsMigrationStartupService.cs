using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// Moves a stored legacy settings document into the global settings once, right after storage is
/// set up; the document is then marked migrated, so later starts keep later changes.
/// </summary>
public class LegacySettingsMigrationStartupService(LegacyServerSettingsDatabase legacyServerSettingsDatabase, GlobalAppSettings appSettings) : IStartupService
{
    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        var serverSettings = await legacyServerSettingsDatabase.GetAsync(cancellationToken).ConfigureAwait(false);
        if (serverSettings is { Migrated: false })
        {
            await appSettings.UpdateGlobalScopeAsync((settings, defaults) => settings.MigrateToGlobalAppSettings(serverSettings, defaults), cancellationToken).ConfigureAwait(false);
            serverSettings.Migrated = true;
            await legacyServerSettingsDatabase.UpdateAsync(serverSettings, cancellationToken).ConfigureAwait(false);
        }

        return StartupServiceStartResult.Success;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
