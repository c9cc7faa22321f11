using Avalonia.Controls;

namespace Pelritor.App.Services;

/// <summary>What this platform's windows can do for the quick menu, as the platform itself answers.</summary>
public sealed record AppearanceCapabilities(bool SupportsLayeredWindows, bool SupportsBackdropBlur)
{
    /// <summary>
    /// Asks a window that is never shown for a see-through, then a blurred background, and reads
    /// what the windowing system granted (on X11 both need a compositor, blur one that offers it).
    /// </summary>
    public static AppearanceCapabilities Probe()
    {
        var window = new Window { TransparencyLevelHint = [WindowTransparencyLevel.Transparent] };
        var layered = window.ActualTransparencyLevel == WindowTransparencyLevel.Transparent;
        window.TransparencyLevelHint = [WindowTransparencyLevel.Blur];
        var blur = window.ActualTransparencyLevel == WindowTransparencyLevel.Blur;
        window.Close();
        return new(layered, blur);
    }
}
