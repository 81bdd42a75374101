using Newtonsoft.Json;

namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public class ClientSettingsDto
{
    /// <summary>
    /// Stored under "Licensing", the name that LicenseSettingsWriter writes it under.
    /// </summary>
    [JsonProperty(nameof(Licensing))]
    public ClientSettingsLicensingDto? Licensing { get; set; }
}
