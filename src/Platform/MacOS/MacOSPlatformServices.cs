using System.Diagnostics;
using System.Runtime.InteropServices;
using Pelritor.Core.Platform;

namespace Pelritor.Platform.MacOS;

public sealed class MacOSPlatformServices : IPlatformServices
{
    private readonly Lazy<bool> _reducedMotion = new(() =>
        ProcessOutput.Read("defaults", "read", "com.apple.universalaccess", "reduceMotion") == "1");

    /// <summary>The Accessibility "Reduce motion" setting, read once.</summary>
    public bool PrefersReducedMotion => _reducedMotion.Value;

    public void RevealInFileManager(string path) =>
        Process.Start("open", Directory.Exists(path) ? [path] : ["-R", path])?.Dispose();

    public void OpenUrl(Uri url) => Process.Start("open", [url.AbsoluteUri])?.Dispose();

    /// <summary>The Accessibility permission under Privacy and Security, which global triggers need.</summary>
    public bool NeedsAccessibilityPermission => OperatingSystem.IsMacOS() && !AXIsProcessTrusted();

    public void OpenAccessibilitySettings() =>
        Process.Start("open", ["x-apple.systempreferences:com.apple.preference.security?Privacy_Accessibility"])?.Dispose();

    [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool AXIsProcessTrusted();
}
