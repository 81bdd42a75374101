using Newtonsoft.Json;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.Json;

namespace Oblatix.ManicTime.Server.ClientSettings;

/// <summary>
/// The client settings, stored under the settings key "clientSettings". Global is the JSON of the
/// global ClientSettingsDto; each profile holds the JSON of a ClientSettingsDto too.
/// </summary>
public record ClientSettings(string? Version, bool Locked, string? Global, ClientSettingsProfile[]? Profiles)
{
    public ClientSettingsDto? DeserializeGlobal()
    {
        return Global == null ? null : JsonConvert.DeserializeObject<ClientSettingsDto>(Global, JsonSettings.Default);
    }
}
