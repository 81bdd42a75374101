using System.Xml.Linq;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public class ClientSettingsDto
{
    /// <summary>
    /// Stored under "Licensing", the name that LicenseSettingsWriter writes it under.
    /// </summary>
    [JsonProperty(nameof(Licensing))]
    public ClientSettingsLicensingDto? Licensing { get; set; }

    public ClientSettingsServerDto? Server { get; set; }

    public static ClientSettingsDto CreateDefaultGlobal() => new();

    public static ClientSettingsDto CreateDefaultEveryone() => new() { Server = new ClientSettingsServerDto() };

    /// <summary>
    /// The deployment file of a legacy XML one (Server with Url and Password elements); its
    /// password is kept as the legacy settings held it, protected like the stored deployment file.
    /// Null without a file.
    /// </summary>
    public static DeploymentFileDto? FromXmlDeploymentFile(string? xml)
    {
        var server = string.IsNullOrEmpty(xml) ? null : XElement.Parse(xml).Element("Server");
        return server == null ? null : new DeploymentFileDto { Server = new ClientSettingsServerDto { Url = (string?)server.Element("Url"), Password = (string?)server.Element("Password") } };
    }
}
