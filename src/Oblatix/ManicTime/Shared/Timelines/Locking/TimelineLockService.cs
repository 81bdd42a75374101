using System.Collections.Concurrent;
using System.Reactive.Disposables;

namespace Oblatix.ManicTime.Shared.Timelines.Locking;

/// <summary>
/// One lock per timeline key, held by one updater at a time.
/// </summary>
public class TimelineLockService
{
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new();

    /// <summary>
    /// Waits up to the timeout for the timeline's lock (TimeoutException after it); disposing the
    /// result releases the lock.
    /// </summary>
    public async Task<IDisposable> LockTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken)
    {
        var semaphore = _locks.GetOrAdd(timelineKey, _ => new SemaphoreSlim(1, 1));
        if (!await semaphore.WaitAsync(timeout, cancellationToken).ConfigureAwait(false))
        {
            throw new TimeoutException($"Timeline {timelineKey} is locked.");
        }

        return Disposable.Create(() => semaphore.Release());
    }
}
