using SkiaSharp;

namespace Pelritor.Engines.Infrastructure;

public static class EngineCaches
{
    /// <summary>Drops what the image engine keeps between conversions: decoded glyphs and resources.</summary>
    public static void Release() => SKGraphics.PurgeAllCaches();
}
