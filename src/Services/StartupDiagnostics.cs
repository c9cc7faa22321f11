using System;
using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Pelritor.App.Services;

/// <summary>
/// Minimal logging pipeline, written before any other IoC dependency.
/// </summary>
internal static class StartupDiagnostics
{
    public static ILogger CreateEarlyLogger(string logDirectory)
    {
        // Only I/O, permission and bad-path errors fall back to a no-op logger so that startup can
        // go on without a log file. Any other exception still propagates.
        try
        {
            return new FileLoggerProvider(logDirectory)
                .CreateLogger("Pelritor.App.Program");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return NullLogger.Instance;
        }
    }

    /// <summary>
    /// Single-line startup context, logged before anything else can fail:
    /// which build, from where, installed or portable, how elevated.
    /// </summary>
    public static string Describe(
        string version,
        string? executable,
        string installKind,
        Core.Platform.ElevationState elevation,
        string operatingSystem,
        int argumentCount) =>
        string.Format(
            "Pelritor {0} starting: {1} ({2}), {3}, {4}, {5} argument(s)",
            version, executable ?? "(unknown path)", installKind,
            elevation, operatingSystem, argumentCount);

    /// <summary>
    /// installed wins over release, so an installed copy is never reported as portable.
    /// </summary>
    public static string InstallKind(bool installed, bool release) =>
        installed ? "installed" : release ? "portable" : "development build";

    /// <summary>Readable platform name with its bitness, for crash reports.</summary>
    public static string OperatingSystemText() =>
        $"{System.Runtime.InteropServices.RuntimeInformation.OSDescription.Trim()} {System.Runtime.InteropServices.RuntimeInformation.OSArchitecture}";

    /// <summary>
    /// Routes unhandled and unobserved task exceptions into the log.
    /// Nothing is shown to the user; this only records them.
    /// </summary>
    public static void LogUnhandledExceptions(ILogger log)
    {
        // ExceptionObject need not be an Exception. In that case it is logged as the message
        // argument, and the exception parameter is null.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            log.LogCritical(
                e.ExceptionObject as Exception,
                "Unhandled exception (process ending: {Terminating}): {Object}",
                e.IsTerminating,
                e.ExceptionObject is Exception ? "see below" : e.ExceptionObject);

        // SetObserved is not called here, so this only adds a log entry and leaves the runtime's
        // handling unchanged.
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
            log.LogError(e.Exception, "A background task failed and nobody looked at the error");
    }
}
