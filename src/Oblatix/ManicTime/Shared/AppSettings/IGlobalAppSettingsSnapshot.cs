namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Settings as they were when the snapshot was taken, read by dotted key.
/// </summary>
public interface IGlobalAppSettingsSnapshot
{
    T? Get<T>(string key);
}
