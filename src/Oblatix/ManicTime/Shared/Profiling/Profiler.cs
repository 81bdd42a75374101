using System.Collections.Concurrent;
using System.Diagnostics;

namespace Oblatix.ManicTime.Shared.Profiling;

/// <summary>
/// Measures named tasks: each one is timed from NewTask until it is disposed, and the times are
/// summed by name.
/// </summary>
public static class Profiler
{
    internal static readonly ConcurrentDictionary<string, (int Count, TimeSpan Total)> Tasks = new();

    public static IDisposable NewTask(string name) => new ProfilerTask(name);

    /// <summary>
    /// A task measured under its name, followed by the detail when one is given.
    /// </summary>
    public static IDisposable Task(string name, string? detail = null) => new ProfilerTask(detail == null ? name : $"{name} {detail}");

    private class ProfilerTask(string name) : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public void Dispose()
        {
            Tasks.AddOrUpdate(name, (1, _stopwatch.Elapsed), (_, t) => (t.Count + 1, t.Total + _stopwatch.Elapsed));
        }
    }
}
