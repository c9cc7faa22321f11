using Pelritor.Core.Presets;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SkiaSharp;

namespace Pelritor.Engines.Watermarks;

/// <summary>Stamps the watermark on every page of a PDF, whichever engine wrote it.</summary>
internal static class PdfWatermark
{
    /// <summary>Pixels a point in the picture of the mark laid over each page.</summary>
    private const double Scale = 2;

    /// <summary>Draws the watermark over each page of the file and saves it; leaves the file alone when it is disabled.</summary>
    public static void Apply(string path, WatermarkOptions options, CancellationToken cancellationToken)
    {
        if (!options.Enabled) return;
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Modify);
        // Pages of one size get the same picture of the mark: it is drawn, and stored, once.
        var overlays = new Dictionary<(double Width, double Height), XImage>();
        try
        {
            foreach (var page in document.Pages)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var size = (Width: page.Width.Point, Height: page.Height.Point);
                if (!overlays.TryGetValue(size, out var image))
                    overlays[size] = image = Overlay(size.Width, size.Height, options);
                using var graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
                graphics.DrawImage(image, 0, 0, size.Width, size.Height);
            }
            document.Save(path);
        }
        finally
        {
            foreach (var image in overlays.Values)
                image.Dispose();
        }
    }

    /// <summary>The mark alone on a transparent page of the given size in points.</summary>
    private static XImage Overlay(double width, double height, WatermarkOptions options)
    {
        using var overlay = new SKBitmap((int)Math.Ceiling(width * Scale), (int)Math.Ceiling(height * Scale));
        using (var canvas = new SKCanvas(overlay))
        {
            canvas.Clear(SKColors.Transparent);
            WatermarkRenderer.Draw(canvas, width, height, Scale, options);
        }
        using var data = overlay.Encode(SKEncodedImageFormat.Png, 100);
        return XImage.FromStream(new MemoryStream(data.ToArray()));
    }
}
