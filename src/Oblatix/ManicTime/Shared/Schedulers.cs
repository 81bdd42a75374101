using System.Reactive.Concurrency;

namespace Oblatix.ManicTime.Shared;

public static class Schedulers
{
    /// <summary>
    /// Runs work on the task pool, off the thread that publishes.
    /// </summary>
    public static IScheduler TaskPool => TaskPoolScheduler.Default;
}
