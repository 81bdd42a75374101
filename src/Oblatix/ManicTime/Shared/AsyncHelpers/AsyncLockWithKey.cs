namespace Oblatix.ManicTime.Shared.AsyncHelpers;

/// <summary>
/// One lock per key: callers with the same key run one at a time, callers with other keys do not
/// wait. A key's lock is dropped when nobody holds or waits for it.
/// </summary>
public class AsyncLockWithKey(bool ignoreCase)
{
    private readonly Dictionary<string, (SemaphoreSlim Semaphore, int Users)> _locks = new(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

    public async Task<IDisposable> LockAsync(string key, CancellationToken cancellationToken = default)
    {
        SemaphoreSlim semaphore;
        lock (_locks)
        {
            semaphore = _locks.TryGetValue(key, out var entry) ? entry.Semaphore : new SemaphoreSlim(1, 1);
            _locks[key] = (semaphore, entry.Users + 1);
        }

        try
        {
            await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            Release(key, false);
            throw;
        }

        return new Releaser(() => Release(key, true));
    }

    private void Release(string key, bool held)
    {
        lock (_locks)
        {
            var entry = _locks[key];
            if (held)
            {
                entry.Semaphore.Release();
            }

            if (entry.Users == 1)
            {
                _locks.Remove(key);
            }
            else
            {
                _locks[key] = (entry.Semaphore, entry.Users - 1);
            }
        }
    }

    private class Releaser(Action release) : IDisposable
    {
        public void Dispose() => release();
    }
}
