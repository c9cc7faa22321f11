namespace Pelritor.Core.Platform;

/// <summary>
/// Whether this process runs with administrator rights (root on Linux and macOS), and whether,
/// elevated, it has no desktop shell to start an unelevated copy through.
/// </summary>
public sealed record ElevationState(bool IsElevated, bool ShellCannotReachPelritor)
{
    public static ElevationState Current()
    {
        var elevated = Environment.IsPrivilegedProcess;
        return new(elevated, elevated && OperatingSystem.IsWindows()
            && System.Diagnostics.Process.GetProcessesByName("explorer").Length == 0);
    }

    public override string ToString() => !IsElevated
        ? "not elevated"
        : ShellCannotReachPelritor ? "elevated, no shell" : "elevated";
}
