using System.Diagnostics;
using System.Runtime.InteropServices;
using Pelritor.Core.Platform;

namespace Pelritor.Platform.Windows;

public sealed class WindowsPlatformServices : IPlatformServices
{
    private const uint GetClientAreaAnimation = 0x1042;

    /// <summary>"Show animations in Windows" turned off.</summary>
    public bool PrefersReducedMotion =>
        OperatingSystem.IsWindows() && SystemParametersInfo(GetClientAreaAnimation, 0, out var animate, 0) && !animate;

    public void RevealInFileManager(string path) =>
        Process.Start("explorer.exe", Directory.Exists(path) ? $"\"{path}\"" : $"/select,\"{path}\"")?.Dispose();

    public void OpenUrl(Uri url) => Process.Start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true })?.Dispose();

    /// <summary>Windows asks no permission to follow the mouse and keys.</summary>
    public bool NeedsAccessibilityPermission => false;

    public void OpenAccessibilitySettings()
    {
    }

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SystemParametersInfo(uint action, uint param, [MarshalAs(UnmanagedType.Bool)] out bool value, uint winIni);
}
