using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using Pelritor.Core.Conversion;
using SkiaSharp;

namespace Pelritor.Engines.Images;

internal static class ImageFiles
{
    /// <summary>The picture in a file: TIFF through LibTiff, every other kind through Skia.</summary>
    public static SKBitmap Decode(string path)
    {
        var extension = Path.GetExtension(path).ToLowerInvariant();
        var bitmap = extension is ".tif" or ".tiff" ? DecodeTiff(path) : SKBitmap.Decode(path);
        return bitmap ?? throw new ConversionException("errors.unreadable_image", sourcePath: path);
    }

    /// <summary>The picture over white, for formats without transparency.</summary>
    public static SKBitmap Flatten(SKBitmap bitmap)
    {
        var flat = new SKBitmap(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Opaque);
        using var canvas = new SKCanvas(flat);
        canvas.Clear(SKColors.White);
        canvas.DrawBitmap(bitmap, 0, 0);
        return flat;
    }

    private static SKBitmap? DecodeTiff(string path)
    {
        using var tiff = Tiff.Open(path, "r");
        if (tiff is null) return null;
        var width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
        var height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
        var raster = new int[width * height];
        if (!tiff.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT)) return null;
        // Each value holds red in its lowest byte, so the bytes in memory are R, G, B, A.
        var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        Marshal.Copy(raster, 0, bitmap.GetPixels(), raster.Length);
        return bitmap;
    }
}
