// Stand-in for the licence library that checks licence keys. This server has no licence data, so
// it refuses every key: no licence name and key is ever valid.

/// <summary>
/// The details of the licence of a name and key, or null when the key is not valid.
/// </summary>
internal class LicenseValidator
{
    public LicenseDetails? Validate(string? licenseName, string? licenseKey) => null;
}
