using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.Profiling;

public static class ProfilerController
{
    /// <summary>
    /// Writes the measured tasks and the application's running time to the application log.
    /// </summary>
    public static void Stop(Func<TimeSpan> getAppTime)
    {
        foreach (var (name, (count, total)) in Profiler.Tasks)
        {
            ApplicationLog.WriteInfo("Profiler: {0} ran {1} times, {2} in all", name, count, total);
        }

        ApplicationLog.WriteInfo("Profiler stopped after {0}", getAppTime());
    }
}
