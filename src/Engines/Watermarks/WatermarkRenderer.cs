using Pelritor.Core.Presets;
using Pelritor.Engines.Images;
using SkiaSharp;

namespace Pelritor.Engines.Watermarks;

/// <summary>Draws the watermark's layout with Skia, for the preview and for the outputs alike.</summary>
internal static class WatermarkRenderer
{
    /// <summary>
    /// Draws the watermark on a canvas that shows a page of the given size in page units, at
    /// <paramref name="scale"/> pixels a unit; nothing when it is disabled or its colour is not valid.
    /// </summary>
    public static void Draw(SKCanvas canvas, double pageWidth, double pageHeight, double scale, WatermarkOptions options)
    {
        if (!options.Enabled || !SKColor.TryParse(options.Color, out var color)) return;
        using var logoBitmap = options.LogoPath.Length > 0 ? ImageFiles.Decode(options.LogoPath) : null;
        using var logo = logoBitmap is null ? null : SKImage.FromBitmap(logoBitmap);
        var layout = WatermarkLayout.Compute(pageWidth, pageHeight, options, logo is null ? null : new SKSizeI(logo.Width, logo.Height));
        using var font = WatermarkLayout.Font(options, layout.FontSize);
        // The opacity is the paint's alpha, which fades the logo as much as the text.
        using var paint = new SKPaint();
        paint.IsAntialias = true;
        paint.Color = color.WithAlpha((byte)Math.Round(options.Opacity * 2.55));
        canvas.Save();
        canvas.Scale((float)scale);
        foreach (var placement in layout.Placements)
        {
            canvas.Save();
            canvas.Translate(placement.Centre);
            canvas.RotateDegrees(placement.Rotation);
            var top = -layout.Size.Height / 2;
            if (logo is not null)
            {
                canvas.DrawImage(logo, SKRect.Create(-layout.Size.Width / 2, top, layout.Size.Width, layout.Size.Height),
                    new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);
            }
            else
            {
                for (var line = 0; line < layout.Lines.Length; line++)
                    canvas.DrawText(layout.Lines[line], 0, top + line * layout.LineHeight - font.Metrics.Ascent, SKTextAlign.Center, font, paint);
            }
            canvas.Restore();
        }
        canvas.Restore();
    }

    /// <summary>A copy of a page's bitmap with the watermark drawn on it; the page spans the whole bitmap.</summary>
    public static SKBitmap Drawn(SKBitmap page, double pageWidth, double pageHeight, WatermarkOptions options)
    {
        // Drawn on a new premultiplied bitmap: Skia cannot draw on TIFF's unpremultiplied pixels,
        // and a grey picture would turn a coloured mark grey.
        var result = new SKBitmap(page.Width, page.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var canvas = new SKCanvas(result);
        canvas.Clear(SKColors.Transparent);
        canvas.DrawBitmap(page, 0, 0, SKSamplingOptions.Default);
        Draw(canvas, pageWidth, pageHeight, page.Width / pageWidth, options);
        return result;
    }

    /// <summary>
    /// Takes a picture and gives it back with the watermark in its pixels: a new bitmap when one is
    /// drawn, the picture being disposed, else the picture itself.
    /// </summary>
    public static SKBitmap Apply(SKBitmap picture, WatermarkOptions options)
    {
        if (!options.Enabled) return picture;
        using (picture)
            return Drawn(picture, picture.Width, picture.Height, options);
    }
}
