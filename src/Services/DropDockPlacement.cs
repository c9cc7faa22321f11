using Avalonia;
using Pelritor.Core.Settings;

namespace Pelritor.App.Services;

/// <summary>A screen as the drop dock sees it: its working area in pixels, its scaling and whether it is the main one.</summary>
public sealed record DropDockScreen(PixelRect Area, double Scale, bool Primary);

/// <summary>Where the drop dock goes: its saved place, kept on a screen that is there now.</summary>
public static class DropDockPlacement
{
    /// <summary>The dock's side and its distance from the screen's corner when never placed, in device-independent pixels.</summary>
    private const double Side = 64, Inset = 24;

    /// <summary>
    /// The saved place on the screen it was saved on, scaled to that screen's scaling now; a
    /// screen that is gone gives the saved place on the primary screen; never placed, the
    /// primary screen's lower right corner.
    /// </summary>
    public static PixelPoint Restore(DropDockSettings settings, IReadOnlyList<DropDockScreen> screens)
    {
        var primary = screens.FirstOrDefault(screen => screen.Primary) ?? screens.FirstOrDefault();
        if (primary is null) return new PixelPoint(settings.X, settings.Y);
        if (settings.SavedScale <= 0)
        {
            var inset = (int)Math.Round((Side + Inset) * primary.Scale);
            return Clamp(new PixelPoint(primary.Area.Right - inset, primary.Area.Bottom - inset), primary);
        }
        var saved = screens.FirstOrDefault(screen => screen.Area.X == settings.ScreenX && screen.Area.Y == settings.ScreenY) ?? primary;
        var factor = saved.Scale / settings.SavedScale;
        return Clamp(new PixelPoint(
            saved.Area.X + (int)Math.Round((settings.X - settings.ScreenX) * factor),
            saved.Area.Y + (int)Math.Round((settings.Y - settings.ScreenY) * factor)), saved);
    }

    /// <summary>The point moved so that the whole dock lies inside the screen's working area.</summary>
    public static PixelPoint Clamp(PixelPoint point, DropDockScreen screen)
    {
        var side = (int)Math.Ceiling(Side * screen.Scale);
        return new PixelPoint(
            Math.Clamp(point.X, screen.Area.X, Math.Max(screen.Area.X, screen.Area.Right - side)),
            Math.Clamp(point.Y, screen.Area.Y, Math.Max(screen.Area.Y, screen.Area.Bottom - side)));
    }
}
