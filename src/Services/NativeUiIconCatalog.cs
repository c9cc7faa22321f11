/*
 * Resolves a fixed set of UI icon keys to bitmaps from embedded assets for a given render scaling.
 * Get tries an image drawn for the exact pixel size when the scaling matches a known class, then a
 * master image, then a fallback folder. Load caches each successful bitmap per key and size slot
 * under one shared lock.
 */
using System.IO;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Pelritor.App.Services;

/// <summary>
/// Loads Pelritor's coordinated Native UI icon family as Avalonia bitmaps.
/// </summary>
public static class NativeUiIconCatalog
{
    /// <summary>
    /// Scalings with hand-sized assets, each 54 DIP times the scale, rounded: 1.25 gives 67.5,
    /// stored as 68.
    /// </summary>
    private static readonly (double Scale, int Pixels)[] Classes =
    [
        (1.0, 54),
        (1.25, 68),
        (1.5, 81),
        (2.0, 108)
    ];

    /// <summary>
    /// Slot is a positive pixel size for exact assets, 0 for the master image, -1 for the fallback
    /// folder.
    /// </summary>
    private static readonly Dictionary<(string Key, int Pixels), Bitmap> Cache = new();

    public static IReadOnlyList<string> Keys { get; } =
    [
        "home", "jobs", "general", "triggers", "toolbar", "presets", "watch",
        "theme", "engines", "about"
    ];

    /// <summary>Nominal icon size in device-independent pixels.</summary>
    public const double NominalSizeDip = 54;

    public static int NativePixelsForScale(double renderScaling)
    {
        if (!double.IsFinite(renderScaling) || renderScaling <= 0)
        {
            return 0;
        }

        // Nearest class is picked but only an exact match counts: 1.75 lands on 1.5, is 0.25 away,
        // and returns 0.
        var match = Classes.MinBy(item => Math.Abs(item.Scale - renderScaling));
        return Math.Abs(match.Scale - renderScaling) <= 0.0001 ? match.Pixels : 0;
    }

    public static int TargetPixels(double renderScaling)
    {
        double scale = double.IsFinite(renderScaling) && renderScaling > 0 ? renderScaling : 1.0;
        // Bad scaling counts as 1.0 and is capped at 16; 1.75 gives 94.5, rounded to 95, and tiny
        // scalings still yield 1.
        return Math.Max(1, (int)Math.Round(NominalSizeDip * Math.Min(scale, 16), MidpointRounding.AwayFromZero));
    }

    public static IImage? Get(string key, double renderScaling = 1.0)
    {
        if (!Keys.Contains(key, StringComparer.Ordinal))
        {
            return null;
        }

        lock (Cache)
        {
            int pixels = NativePixelsForScale(renderScaling);
            if (pixels > 0)
            {
                var exact = Load(key, pixels, $"avares://HexFile/Assets/Icons/UiNeutral/size-{pixels}/{key}.png");
                if (exact is not null)
                {
                    return exact;
                }
            }

            return Load(key, 0, $"avares://HexFile/Assets/Icons/UiNeutral/master/{key}.png")
                ?? Load(key, -1, $"avares://HexFile/Assets/Icons/Ui/{key}.png");
        }
    }

    private static Bitmap? Load(string key, int pixels, string resource)
    {
        if (Cache.TryGetValue((key, pixels), out Bitmap? bmp))
        {
            return bmp;
        }

        try
        {
            var uri = new Uri(resource);
            if (!AssetLoader.Exists(uri))
            {
                return null;
            }

            using var stream = AssetLoader.Open(uri);
            bmp = new Bitmap(stream);
            // A wrong-sized exact asset is disposed and not cached, so Get falls through to the
            // master image.
            if (pixels > 0 && (bmp.PixelSize.Width != pixels || bmp.PixelSize.Height != pixels))
            {
                bmp.Dispose();
                return null;
            }

            Cache[(key, pixels)] = bmp;
            return bmp;
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or ArgumentException or NotSupportedException or InvalidOperationException)
        {
            return null;
        }
    }
}
