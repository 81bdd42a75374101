namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// How IGlobalAppSettingsUpdater.Delete deletes: DeleteKey removes the key with its value.
/// </summary>
public enum DeleteOptions
{
    DeleteKey
}
