namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public class ClientSettingsLicensingDto
{
    /// <summary>
    /// The stored licence key as LicenseKey.Format writes it.
    /// </summary>
    public string? License { get; set; }
}
