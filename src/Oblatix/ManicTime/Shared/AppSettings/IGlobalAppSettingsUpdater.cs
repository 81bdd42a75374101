namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Reads like a snapshot, including its own changes; nothing is stored until CommitAsync.
/// </summary>
public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
    void Set(string key, object? value);

    /// <summary>
    /// The root keys of the settings as this updater reads them.
    /// </summary>
    IEnumerable<string> GetAllRootKeys();

    void Delete(string key, DeleteOptions options);

    Task CommitAsync(CancellationToken cancellationToken);
}
