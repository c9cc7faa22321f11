using System.ComponentModel;
using System.Diagnostics;

namespace Pelritor.Platform.Windows;

/// <summary>Starting a program without administrator rights, through the desktop shell.</summary>
public static class Elevation
{
    /// <summary>
    /// Explorer starts what it is given with its own rights, which are not elevated. Explorer
    /// passes no arguments on, so only an empty <paramref name="arguments"/> can be kept.
    /// </summary>
    public static bool RelaunchThroughShell(string executable, string arguments, out string? error)
    {
        error = !OperatingSystem.IsWindows() ? "Restarting through the desktop shell is only possible on Windows."
            : arguments.Length > 0 ? "Explorer cannot pass arguments on." : null;
        if (error is not null) return false;
        try
        {
            Process.Start("explorer.exe", $"\"{executable}\"")?.Dispose();
            return true;
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            error = ex.Message;
            return false;
        }
    }
}
