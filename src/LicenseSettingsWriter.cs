/*
 * Validates a license key and saves its formatted text in the global client settings, replacing
 * only the licensing entry.
 */
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

internal class LicenseSettingsWriter(GlobalAppSettings globalAppSettings, IClientSettingsService clientSettingsService)
{
    private readonly GlobalAppSettings globalAppSettings = globalAppSettings;
    private readonly IClientSettingsService clientSettingsService = clientSettingsService;

    public async Task UpdateLicenseAsync(LicenseKey license, CancellationToken cancellationToken = default)
    {
        // User keys must return license data from the client settings service or the method
        // throws; other key kinds are saved without that check.
        if (license.Kind == LicenseKeyKind.User)
        {
            var details = clientSettingsService.CheckLicenseAndReturnDataOrNull(license.Prefix, license.Suffix);
            if (details == null)
                throw new InvalidOperationException("The license key is not valid.");
        }

        var licenceSettings = new ClientSettingsLicensingDto { License = license.Format() };

        using var updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);

        var settings = updater.GetClientSettings();
        // The licensing entry is rebuilt on top of the current global dynamic settings, so entries
        // other than licensing are carried over.
        updater.SetClientSettings(settings with {
            Global = new DynamicSettings(settings.Global)
                .Update(nameof(ClientSettingsDto.Licensing), licenceSettings).Serialize()
        });
        // Nothing is persisted until this commit; the using declaration disposes the updater
        // afterwards.
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
