namespace Oblatix.ManicTime.Server;

/// <summary>
/// The licence check: the details of the licence of a name (a key's prefix) and key (its suffix),
/// or null when the check refuses them.
/// </summary>
internal interface IClientSettingsService
{
    LicenseDetails? CheckLicenseAndReturnDataOrNull(string? licenseName, string? licenseKey);
}
