using CommunityToolkit.Mvvm.ComponentModel;
using Pelritor.Core.Platform;
using Pelritor.Platform.Windows;
using Microsoft.Extensions.Logging;

namespace Pelritor.App.Services;

/// <summary>
/// Owns the runtime elevation lifecycle: the active <see cref="ElevationState"/> and the
/// Settings restart action back to the normal front-end.
/// </summary>
public sealed partial class ElevationService : ObservableObject
{
    private readonly ILogger<ElevationService> _log;
    private readonly Func<string, string> _relaunch;
    private readonly Action _releaseInstance;
    private readonly Action _reacquireInstance;
    private readonly Action _shutdown;

    [ObservableProperty] private bool _restartFailed;

    /// <summary>
    /// Production wiring.
    /// </summary>
    public ElevationService(ILogger<ElevationService> log)
        : this(log, Program.Elevation, RelaunchThroughShell,
            Program.ReleaseInstance, Program.ReacquireInstance, App.Quit)
    {
    }

    internal ElevationService(ILogger<ElevationService> log, ElevationState state,
        Func<string, string> relaunch, Action releaseInstance, Action reacquireInstance, Action shutdown)
    {
        _log = log;
        State = state;
        _relaunch = relaunch;
        _releaseInstance = releaseInstance;
        _reacquireInstance = reacquireInstance;
        _shutdown = shutdown;
    }

    public ElevationState State { get; }

    /// <summary>Elevated without a shell to drive: neither explorer automation nor
    /// de-elevation is possible.</summary>
    public bool ShellCannotReachPelritor => State.ShellCannotReachPelritor;

    /// <summary>
    /// Relaunches the normal front-end through the Windows shell so the fresh process loses
    /// its administrator rights, then exits this process only if the relaunch succeeded.
    /// Returns whether the relaunch was started.
    /// </summary>
    public bool RestartWithoutAdministratorRights(string? executable = null)
    {
        executable ??= Environment.ProcessPath;
        // Without a known executable path nothing is released or launched, and the failure is
        // surfaced through RestartFailed.
        if (string.IsNullOrEmpty(executable))
        {
            _log.LogWarning("Restart without administrator rights: the path of Pelritor.exe is unknown");
            RestartFailed = true;
            return false;
        }
        _log.LogInformation("Restarting without administrator rights through Explorer");
        // The single-instance claim is released before the relaunch so the new process can take
        // it; it is taken back if the relaunch fails.
        _releaseInstance();
        string? error = _relaunch(executable);
        if (error is null)
        {
            // Cleared on success so a previous failure no longer shows in Settings.
            RestartFailed = false;
            // This process exits only after the relaunch reports success, so a failure never
            // leaves the user with no running app.
            _shutdown();
            return true;
        }
        _log.LogWarning("Restart without administrator rights failed: {Error}", error);
        _reacquireInstance();
        RestartFailed = true;
        return false;
    }

    private static string? RelaunchThroughShell(string executable)
        => Pelritor.Platform.Windows.Elevation.RelaunchThroughShell(executable, "",
            out var explorerError) ? null : explorerError ?? "unknown error";
}
