/*
 * Describes one selectable interface style for display: the enum value plus a title, description
 * and base color, from which it builds preview visuals on demand. Brush turns the style into a
 * fill, solid for Water and a diagonal gradient otherwise, mostly with Color as an inner stop,
 * while EdgeBrush picks a fixed outline color per style. For Frost and Nord only, Artwork crops a
 * square corner from the workspace image that ThemeService supplies. Every getter builds a new
 * object on each read, and ToString yields Title.
 */
namespace Pelritor.App.ViewModels.Pages;

public sealed record InterfaceStyleChoice(
    Pelritor.Core.Settings.ThemeInterfaceStyle Value,
    string Title,
    string Description,
    global::Avalonia.Media.Color Color)
{
    /// <summary>
    /// Only these two styles get a cropped Artwork; every other value makes Artwork return null.
    /// </summary>
    public bool HasArtwork => Value is
        Pelritor.Core.Settings.ThemeInterfaceStyle.Frost or
        Pelritor.Core.Settings.ThemeInterfaceStyle.Nord;

    public global::Avalonia.Media.IImage? Artwork
    {
        get
        {
            if (!HasArtwork)
                return null;

            // ThemeService supplies the full image, and its PixelSize drives the crop below.
            var source = Pelritor.App.Services.ThemeService.WorkspaceArtwork(Value);
            // The crop is a square 60% of the shorter side, floored at one pixel; for example, a
            // 1920×1080 image gives (int)(1080×0.6) = 648.
            var size = Math.Max(1, (int)(Math.Min(source.PixelSize.Width, source.PixelSize.Height) * 0.6));
            return new global::Avalonia.Media.Imaging.CroppedBitmap
            {
                Source = source,
                SourceRect = new(
                    source.PixelSize.Width - size,
                    source.PixelSize.Height - size,
                    size,
                    size)
            };
        }
    }

    public global::Avalonia.Media.IBrush Brush
    {
        get
        {
            // Water returns before the gradient switch, so the switch's _ arm never receives
            // Water.
            if (Value == Pelritor.Core.Settings.ThemeInterfaceStyle.Water)
                return new global::Avalonia.Media.SolidColorBrush(Color);

            // The gradient runs from the top-left corner to the bottom-right corner of the filled
            // area.
            return new global::Avalonia.Media.LinearGradientBrush
            {
                StartPoint = global::Avalonia.RelativePoint.TopLeft,
                EndPoint = global::Avalonia.RelativePoint.BottomRight,
                GradientStops = Value switch
                {
                    Pelritor.Core.Settings.ThemeInterfaceStyle.Frost => new()
                    {
                        new(global::Avalonia.Media.Color.Parse("#FFFFFF"), 0),
                        new(Color, 0.35),
                        new(global::Avalonia.Media.Color.Parse("#97A9B8"), 0.7),
                        new(global::Avalonia.Media.Color.Parse("#E1E9EF"), 1)
                    },
                    Pelritor.Core.Settings.ThemeInterfaceStyle.Nord => new()
                    {
                        new(global::Avalonia.Media.Color.Parse("#8A9EAF"), 0),
                        new(Color, 0.3),
                        new(global::Avalonia.Media.Color.Parse("#141F29"), 1)
                    },
                    Pelritor.Core.Settings.ThemeInterfaceStyle.Cotton => new()
                    {
                        new(global::Avalonia.Media.Color.Parse("#FFB1C6"), 0),
                        new(global::Avalonia.Media.Color.Parse("#F76F97"), 0.4),
                        new(global::Avalonia.Media.Color.Parse("#9E74F5"), 0.72),
                        new(global::Avalonia.Media.Color.Parse("#6D4AE6"), 1)
                    },
                    Pelritor.Core.Settings.ThemeInterfaceStyle.Arbutus => new()
                    {
                        new(global::Avalonia.Media.Color.Parse("#FFFFFF"), 0),
                        new(Color, 0.55),
                        new(global::Avalonia.Media.Color.Parse("#BFC9D4"), 0.88),
                        new(global::Avalonia.Media.Color.Parse("#A7431A"), 1)
                    },
                    Pelritor.Core.Settings.ThemeInterfaceStyle.Fog => new()
                    {
                        new(global::Avalonia.Media.Color.Parse("#63758D"), 0),
                        new(Color, 0.45),
                        new(global::Avalonia.Media.Color.Parse("#111D2C"), 0.88),
                        new(global::Avalonia.Media.Color.Parse("#F0B34C"), 1)
                    },
                    Pelritor.Core.Settings.ThemeInterfaceStyle.Willow => new()
                    {
                        new(global::Avalonia.Media.Color.Parse("#F6FBFF"), 0),
                        new(Color, 0.55),
                        new(global::Avalonia.Media.Color.Parse("#7AAED5"), 0.88),
                        new(global::Avalonia.Media.Color.Parse("#236DAB"), 1)
                    },
                    Pelritor.Core.Settings.ThemeInterfaceStyle.Sapphire => new()
                    {
                        new(global::Avalonia.Media.Color.Parse("#366994"), 0),
                        new(Color, 0.45),
                        new(global::Avalonia.Media.Color.Parse("#0B1E36"), 0.88),
                        new(global::Avalonia.Media.Color.Parse("#4D9FFF"), 1)
                    },
                    Pelritor.Core.Settings.ThemeInterfaceStyle.Tahoe => new()
                    {
                        new(global::Avalonia.Media.Color.Parse("#5AC8FA"), 0),
                        new(Color, 0.2),
                        new(global::Avalonia.Media.Color.Parse("#125BB2"), 0.55),
                        new(global::Avalonia.Media.Color.Parse("#123D91"), 1)
                    },
                    _ => new()
                    {
                        new(global::Avalonia.Media.Color.Parse("#B6F0E3"), 0),
                        new(Color, 0.55),
                        new(global::Avalonia.Media.Color.Parse("#16879D"), 1)
                    }
                }
            };
        }
    }

    /// <summary>
    /// Color is ignored here: each style maps to a fixed edge color, and any style not named falls
    /// to the _ arm.
    /// </summary>
    public global::Avalonia.Media.IBrush EdgeBrush => new global::Avalonia.Media.SolidColorBrush(Value switch
    {
        Pelritor.Core.Settings.ThemeInterfaceStyle.Cotton =>
            global::Avalonia.Media.Color.Parse("#FFF3DD"),
        Pelritor.Core.Settings.ThemeInterfaceStyle.Water =>
            global::Avalonia.Media.Color.Parse("#80929F"),
        Pelritor.Core.Settings.ThemeInterfaceStyle.Frost =>
            global::Avalonia.Media.Color.Parse("#F7FBFE"),
        Pelritor.Core.Settings.ThemeInterfaceStyle.Nord =>
            global::Avalonia.Media.Color.Parse("#8196A8"),
        Pelritor.Core.Settings.ThemeInterfaceStyle.Arbutus =>
            global::Avalonia.Media.Color.Parse("#AAB8C8"),
        Pelritor.Core.Settings.ThemeInterfaceStyle.Fog =>
            global::Avalonia.Media.Color.Parse("#98ABC3"),
        Pelritor.Core.Settings.ThemeInterfaceStyle.Willow =>
            global::Avalonia.Media.Color.Parse("#6394BE"),
        Pelritor.Core.Settings.ThemeInterfaceStyle.Sapphire =>
            global::Avalonia.Media.Color.Parse("#79ACE2"),
        Pelritor.Core.Settings.ThemeInterfaceStyle.Tahoe =>
            global::Avalonia.Media.Color.Parse("#8CD9FF"),
        _ => global::Avalonia.Media.Color.Parse("#EEF2E5")
    });
    /// <summary>
    /// Text rendering of the choice, such as a plain list item, shows Title.
    /// </summary>
    public override string ToString() => Title;
}
