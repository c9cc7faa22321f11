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
        foreach (var page in document.Pages)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var (width, height) = (page.Width.Point, page.Height.Point);
            using var overlay = new SKBitmap((int)Math.Ceiling(width * Scale), (int)Math.Ceiling(height * Scale));
            using (var canvas = new SKCanvas(overlay))
            {
                canvas.Clear(SKColors.Transparent);
                WatermarkRenderer.Draw(canvas, width, height, Scale, options);
            }
            using var data = overlay.Encode(SKEncodedImageFormat.Png, 100);
            using var stream = new MemoryStream(data.ToArray());
            using var image = XImage.FromStream(stream);
            using var graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            graphics.DrawImage(image, 0, 0, width, height);
        }
        document.Save(path);
    }
}
