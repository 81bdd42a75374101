namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// All three values are nullable, so each consumer must handle absence.
/// </summary>
public class ClientSettingsServerDto
{
    public string? Url { get; set; }

    public string? Password { get; set; }

    public bool? BlurScreenshots { get; set; }
}
