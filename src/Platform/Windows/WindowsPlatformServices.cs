/*
 * Answers the platform services for Windows. Reduced motion comes from the system's client-area
 * animation setting, and folders and links are opened through Explorer and the shell. The file
 * menu verb and the start-with-system entry are written to the current user's registry hive, so
 * changing them needs no administrator rights.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Pelritor.Core.Platform;

namespace Pelritor.Platform.Windows;

public sealed class WindowsPlatformServices : IPlatformServices
{
    /// <summary>
    /// The SystemParametersInfo action that reads whether client-area animations are on.
    /// </summary>
    private const uint GetClientAreaAnimation = 0x1042;

    /// <summary>"Show animations in Windows" turned off.</summary>
    public bool PrefersReducedMotion =>
        OperatingSystem.IsWindows() && SystemParametersInfo(GetClientAreaAnimation, 0, out var animate, 0) && !animate;

    /// <summary>
    /// A folder is opened itself; for a file, Explorer's /select switch opens its folder with the
    /// file selected.
    /// </summary>
    public void RevealInFileManager(string path) =>
        Process.Start("explorer.exe", Directory.Exists(path) ? $"\"{path}\"" : $"/select,\"{path}\"")?.Dispose();

    public void OpenUrl(Uri url) => Process.Start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true })?.Dispose();

    /// <summary>Windows asks no permission to follow the mouse and keys.</summary>
    public bool NeedsAccessibilityPermission => false;

    public void OpenAccessibilitySettings()
    {
    }

    /// <summary>A verb on every file in Explorer's classic menu, for the current user.</summary>
    public void SetContextMenu(bool enabled, string executable, string label)
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("The Explorer menu exists only on Windows.");
        const string verb = @"Software\Classes\*\shell\HexFile";
        if (!enabled)
        {
            // Deleting the whole tree removes the command subkey too, and a verb that was never
            // made is no error.
            Registry.CurrentUser.DeleteSubKeyTree(verb, throwOnMissingSubKey: false);
            return;
        }
        using var key = Registry.CurrentUser.CreateSubKey(verb);
        key.SetValue("", label);
        using var command = key.CreateSubKey("command");
        // %1 is the clicked file's path. It is quoted, as the program is, so paths with spaces
        // stay one argument.
        command.SetValue("", $"\"{executable}\" \"%1\"");
    }

    /// <summary>The current user's Run value.</summary>
    public void SetStartWithSystem(bool enabled, string executable)
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("The Run key exists only on Windows.");
        using var run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
        // Turning off a value that is not there is no error, so this can be called in either
        // state.
        if (enabled) run.SetValue("HexFile", $"\"{executable}\"");
        else run.DeleteValue("HexFile", throwOnMissingValue: false);
    }

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SystemParametersInfo(uint action, uint param, [MarshalAs(UnmanagedType.Bool)] out bool value, uint winIni);
}
