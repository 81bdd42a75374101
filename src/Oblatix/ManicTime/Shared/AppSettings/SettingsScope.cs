namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// A stored scope of settings besides the global one, for example ("User", "5").
/// </summary>
public record SettingsScope(string Kind, string Id);
