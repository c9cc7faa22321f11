using System.Diagnostics;
using Pelritor.Core.Platform;

namespace Pelritor.Platform.Linux;

public sealed class LinuxPlatformServices : IPlatformServices
{
    private readonly Lazy<bool> _reducedMotion = new(() =>
        ProcessOutput.Read("gsettings", "get", "org.gnome.desktop.interface", "enable-animations") == "false");

    /// <summary>The desktop's "enable animations" switch, read once.</summary>
    public bool PrefersReducedMotion => _reducedMotion.Value;

    /// <summary>Opens the folder in the desktop's file manager through xdg-open.</summary>
    public void RevealInFileManager(string path) =>
        Process.Start("xdg-open", [Directory.Exists(path) ? path : Path.GetDirectoryName(path) ?? path])?.Dispose();

    public void OpenUrl(Uri url) => Process.Start("xdg-open", [url.AbsoluteUri])?.Dispose();

    /// <summary>X11 lets any program follow the mouse and keys: there is nothing to give.</summary>
    public bool NeedsAccessibilityPermission => false;

    public void OpenAccessibilitySettings()
    {
    }
}
