/*
 * Fits a window's logical client size, minimum size and pixel position to a display work area.
 * When the area or scaling is unusable, the inputs come back unchanged; otherwise each dimension
 * that overflows shrinks to the area minus margins and frame, and the window moves only if an edge
 * leaves the area.
 */
using Avalonia;

namespace Pelritor.App.Views;

/// <summary>Keeps Avalonia's logical main-window size aligned with the selected display's physical work area.</summary>
internal static class MainWindowWorkArea
{
    private const double Margin = 16;

    internal static MainWindowFit Fit(
        PixelRect area,
        double scaling,
        Size client,
        Size minimum,
        Size frameExtra,
        PixelPoint position)
    {
        if (area.Width <= 0 || area.Height <= 0 || !double.IsFinite(scaling) || scaling <= 0)
            return new(client, minimum, position);

        // A 16-unit margin in pixels, capped at a quarter of the smaller side: scaling 1.5 gives
        // 24, but an area 80 pixels high caps it at 20.
        var margin = Math.Min((int)Math.Ceiling(Margin * scaling), Math.Min(area.Width, area.Height) / 4);
        var usableWidth = Math.Max(1, (area.Width - 2 * margin) / scaling - frameExtra.Width);
        var usableHeight = Math.Max(1, (area.Height - 2 * margin) / scaling - frameExtra.Height);
        var window = new Size(
            (client.Width + frameExtra.Width) * scaling <= area.Width ? client.Width : usableWidth,
            (client.Height + frameExtra.Height) * scaling <= area.Height ? client.Height : usableHeight);
        // Capping the minimum keeps it from exceeding a shrunken size.
        var limit = new Size(Math.Min(minimum.Width, usableWidth), Math.Min(minimum.Height, usableHeight));
        var width = (int)Math.Ceiling((window.Width + frameExtra.Width) * scaling);
        var height = (int)Math.Ceiling((window.Height + frameExtra.Height) * scaling);
        // The long sum avoids int overflow, and Math.Max keeps the clamp range valid, pinning an
        // oversized window to the left margin.
        var left = position.X >= area.X && (long)position.X + width <= area.Right
            ? position.X
            : Math.Clamp(position.X, area.X + margin, Math.Max(area.X + margin, area.Right - margin - width));
        var top = position.Y >= area.Y && (long)position.Y + height <= area.Bottom
            ? position.Y
            : Math.Clamp(position.Y, area.Y + margin, Math.Max(area.Y + margin, area.Bottom - margin - height));
        return new(window, limit, new(left, top));
    }
}

internal readonly record struct MainWindowFit(Size ClientSize, Size MinimumSize, PixelPoint Position);
