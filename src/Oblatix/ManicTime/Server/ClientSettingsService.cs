namespace Oblatix.ManicTime.Server;

/// <summary>
/// Checks licence keys with the licence library.
/// </summary>
internal class ClientSettingsService : IClientSettingsService
{
    private readonly LicenseValidator _licenseValidator = new();

    public LicenseDetails? CheckLicenseAndReturnDataOrNull(string? licenseName, string? licenseKey)
    {
        return _licenseValidator.Validate(licenseName, licenseKey);
    }
}
