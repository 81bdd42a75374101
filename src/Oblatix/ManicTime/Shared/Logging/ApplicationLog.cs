using Oblatix.ManicTime.Shared.Logging.LogEntries;

namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// The application's own log, written through the FileLoggerWriter that the start hands in.
/// </summary>
public static class ApplicationLog
{
    public static FileLoggerWriter? Writer { get; set; }

    public static void WriteInfo(string message) => Writer?.Write("Information", "Application", message);

    public static void WriteInfo(string format, params object[] args) => WriteInfo(string.Format(format, args));

    public static void WriteInfo(ApplicationStopLogEntry entry) => WriteInfo(entry.ToString());

    public static void WriteError(Exception exception) => Writer?.Write("Error", "Application", exception.ToString());
}
