namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// Appends log lines to server.log in the logs folder. As a logger provider it takes the
/// framework's log messages too.
/// </summary>
public class FileLoggerWriter : ILoggerProvider
{
    private readonly string _logsDir;
    /// <summary>
    /// The lock orders appends from threads in this process only, not writes from other processes.
    /// </summary>
    private readonly object _lock = new();

    public FileLoggerWriter(string logsDir)
    {
        _logsDir = logsDir;
    }

    public void Write(string level, string category, string message)
    {
        // Timestamps are UTC with milliseconds.
        var line = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {level} {category}: {message}{Environment.NewLine}";
        lock (_lock)
        {
            // Called on every write, so a deleted logs folder comes back with the next line.
            Directory.CreateDirectory(_logsDir);
            File.AppendAllText(Path.Combine(_logsDir, "server.log"), line);
        }
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    /// <summary>
    /// Nothing to release; each write opens and closes the file.
    /// </summary>
    public void Dispose()
    {
    }

    private class FileLogger(FileLoggerWriter writer, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Debug and Trace messages are dropped.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (IsEnabled(logLevel))
            {
                // Any exception follows the message on a new line.
                writer.Write(logLevel.ToString(), category, formatter(state, exception) + (exception == null ? "" : Environment.NewLine + exception));
            }
        }
    }
}
