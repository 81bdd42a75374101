namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Reads like a snapshot, including its own changes; nothing is stored until CommitAsync.
/// </summary>
public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
    void Set(string key, object? value);

    Task CommitAsync(CancellationToken cancellationToken);
}
