using Pelritor.Core.Platform;

namespace Pelritor.Platform.Linux;

public sealed class LinuxPlatformServices : IPlatformServices
{
    private readonly Lazy<bool> _reducedMotion = new(() =>
        ProcessOutput.Read("gsettings", "get", "org.gnome.desktop.interface", "enable-animations") == "false");

    /// <summary>The desktop's "enable animations" switch, read once.</summary>
    public bool PrefersReducedMotion => _reducedMotion.Value;
}
