namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// The tracker settings file that the server hands out for client setup.
/// </summary>
public class DeploymentFileDto
{
    public ClientSettingsServerDto? Server { get; set; }

    public string? _override { get; set; }
}
