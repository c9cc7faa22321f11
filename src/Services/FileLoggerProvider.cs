using Microsoft.Extensions.Logging;

namespace Pelritor.App.Services;

/// <summary>Appends log lines of Information and above to hexfile.log in the given folder.</summary>
internal sealed class FileLoggerProvider : ILoggerProvider
{
    /// <summary>Shared by every provider, so the early logger and the container's never interleave lines.</summary>
    private static readonly Lock WriteLock = new();
    private readonly string _path;

    public FileLoggerProvider(string logDirectory)
    {
        Directory.CreateDirectory(logDirectory);
        _path = Path.Combine(logDirectory, "hexfile.log");
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    public void Dispose()
    {
    }

    private void Write(string text)
    {
        try
        {
            lock (WriteLock)
                File.AppendAllText(_path, text);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A log line that cannot be written is dropped; logging never stops the program.
        }
    }

    private sealed class FileLogger(FileLoggerProvider provider, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information && logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;
            var line = $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} {logLevel} {category}: {formatter(state, exception)}{Environment.NewLine}";
            provider.Write(exception is null ? line : line + exception + Environment.NewLine);
        }
    }
}
