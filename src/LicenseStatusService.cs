/*
 * Turns the license string stored in the global client settings into a CurrentUser status. A
 * "None" key yields CurrentUser.NoneKeySelected; any other key has its prefix and suffix checked,
 * and the check's result is paired with the key.
 */
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;

internal class LicenseStatusService(GlobalAppSettings globalAppSettings, IClientSettingsService clientSettingsService) {
    public CurrentUser GetStatus() {
        var snapshot = GlobalAppSettingsExtensions.GetClientSettings(globalAppSettings.GetSnapshotForGlobalScope(null, false)).DeserializeGlobal();
        var licensing = snapshot?.Licensing;
        // A null snapshot, licensing section or license string reaches Parse as null, so GetStatus
        // returns null.
        var clientLicense = LicenseKey.Parse(licensing?.License);
        if (clientLicense is null) {
            return null;
        }

        if (clientLicense.Kind == LicenseKeyKind.None) {
            return CurrentUser.NoneKeySelected;
        }

        var licenseDetails = clientSettingsService.CheckLicenseAndReturnDataOrNull(clientLicense.Prefix, clientLicense.Suffix);
        if (licenseDetails is null) {
            return null;
        }

        return new CurrentUser(clientLicense, licenseDetails);
    }
}
