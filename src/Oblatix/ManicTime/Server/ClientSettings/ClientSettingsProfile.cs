namespace Oblatix.ManicTime.Server.ClientSettings;

/// <summary>
/// Client settings for a group of clients ("everyone" for all of them); Settings is the JSON of a
/// ClientSettingsDto.
/// </summary>
public record ClientSettingsProfile(string Id, string? Name, string? Description, string Settings, bool Enabled, string? Version);
