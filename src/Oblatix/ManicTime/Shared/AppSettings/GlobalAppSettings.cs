using Oblatix.ManicTime.Server.Security;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// The server's settings: the shipped defaults, then the global scope, then the values of the
/// scope asked for. Each stored scope is one JSON file in the settings folder under the data
/// folder; an updater changes a copy, and its commit writes the file and tells the subscribers.
/// </summary>
public class GlobalAppSettings
{
    private static readonly string DefaultsFile =
        Path.Combine(AppContext.BaseDirectory, "Oblatix", "ManicTime", "Shared", "AppSettings", "DefaultSettings.json");

    private readonly DynamicSettings _defaults;
    private readonly string _settingsDir;
    private readonly Dictionary<string, DynamicSettings> _storedScopes = new();
    private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = new();
    private readonly SemaphoreSlim _commitLock = new(1, 1);

    public GlobalAppSettings(string dataDir)
    {
        _defaults = new DynamicSettings(File.ReadAllText(DefaultsFile)).Update("environment.dataDir", dataDir);
        _settingsDir = Path.Combine(dataDir, "settings");
    }

    /// <summary>
    /// A null scope reads the current user context's scope, or the global scope when no user context
    /// is current. With reload, the stored files are read again.
    /// </summary>
    public IGlobalAppSettingsSnapshot GetSnapshot(SettingsScope? scope = null, bool reload = false)
    {
        return new Snapshot(Read(scope ?? UserContext.Current?.Scope, reload));
    }

    /// <summary>
    /// An updater of the current user context's scope, or of the global scope when no user context
    /// is current.
    /// </summary>
    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult<IGlobalAppSettingsUpdater>(new Updater(this, UserContext.Current?.Scope));
    }

    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(SettingsScope scope, CancellationToken cancellationToken)
    {
        return Task.FromResult<IGlobalAppSettingsUpdater>(new Updater(this, scope));
    }

    /// <summary>
    /// The global scope, whatever scope is given.
    /// </summary>
    public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope(SettingsScope? scope, bool reload) => new Snapshot(Read(null, reload));

    public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult<IGlobalAppSettingsUpdater>(new Updater(this, null));
    }

    /// <summary>
    /// Changes the stored global scope by a function of it and the shipped defaults, and commits.
    /// </summary>
    public Task UpdateGlobalScopeAsync(Func<DynamicSettings, DynamicSettings, DynamicSettings> change, CancellationToken cancellationToken) =>
        CommitAsync(null, [settings => change(settings, _defaults)], cancellationToken);

    public IDisposable Subscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
    {
        lock (_subscribers)
        {
            _subscribers.Add(onChanged);
        }

        return new Subscription(() =>
        {
            lock (_subscribers)
            {
                _subscribers.Remove(onChanged);
            }
        });
    }

    private DynamicSettings Read(SettingsScope? scope, bool reload)
    {
        var settings = _defaults.Merge(Load(null, reload));
        return scope == null ? settings : settings.Merge(Load(scope, reload));
    }

    private DynamicSettings Load(SettingsScope? scope, bool reload)
    {
        var path = GetPath(scope);
        lock (_storedScopes)
        {
            if (reload || !_storedScopes.TryGetValue(path, out var settings))
            {
                settings = new DynamicSettings(File.Exists(path) ? File.ReadAllText(path) : null);
                _storedScopes[path] = settings;
            }

            return settings;
        }
    }

    private string GetPath(SettingsScope? scope)
    {
        return Path.Combine(_settingsDir, scope == null ? "global.json" : $"{scope.Kind}.{scope.Id}.json");
    }

    /// <summary>
    /// The changes are applied to the scope as it is stored now, so commits of other updaters made
    /// in the meantime are kept.
    /// </summary>
    private async Task CommitAsync(SettingsScope? scope, IEnumerable<Func<DynamicSettings, DynamicSettings>> changes, CancellationToken cancellationToken)
    {
        await _commitLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var settings = changes.Aggregate(Load(scope, true), (current, change) => change(current));
            var path = GetPath(scope);
            Directory.CreateDirectory(_settingsDir);
            await File.WriteAllTextAsync(path + ".tmp", settings.Serialize(), cancellationToken).ConfigureAwait(false);
            File.Move(path + ".tmp", path, true);
            lock (_storedScopes)
            {
                _storedScopes[path] = settings;
            }
        }
        finally
        {
            _commitLock.Release();
        }

        Action<IGlobalAppSettingsSnapshot>[] subscribers;
        lock (_subscribers)
        {
            subscribers = _subscribers.ToArray();
        }

        var snapshot = GetSnapshot();
        foreach (var subscriber in subscribers)
        {
            subscriber(snapshot);
        }
    }

    private class Snapshot(DynamicSettings settings) : IGlobalAppSettingsSnapshot
    {
        public T? Get<T>(string key) => settings.Get<T>(key);
    }

    private class Updater(GlobalAppSettings owner, SettingsScope? scope) : IGlobalAppSettingsUpdater
    {
        private readonly List<Func<DynamicSettings, DynamicSettings>> _changes = new();
        private DynamicSettings _current = owner.Read(scope, false);

        public T? Get<T>(string key) => _current.Get<T>(key);

        public void Set(string key, object? value) => Change(settings => settings.Update(key, value));

        public IEnumerable<string> GetAllRootKeys() => _current.RootKeys;

        public void Delete(string key, DeleteOptions options) => Change(settings => settings.Remove(key));

        public Task CommitAsync(CancellationToken cancellationToken) => owner.CommitAsync(scope, _changes, cancellationToken);

        public void Dispose()
        {
        }

        private void Change(Func<DynamicSettings, DynamicSettings> change)
        {
            _changes.Add(change);
            _current = change(_current);
        }
    }

    private class Subscription(Action unsubscribe) : IDisposable
    {
        public void Dispose() => unsubscribe();
    }
}
