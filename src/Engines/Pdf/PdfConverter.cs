/*
 * Builds one PDF from the request's sources in their order and saves it to the output. Sources
 * detected as PDF have their pages copied in; any other source is decoded as a picture and given a
 * page of its own. The work runs on a pool thread, and cancellation is checked before each source.
 */
using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Models;
using Pelritor.Core.Presets;
using Pelritor.Engines.Images;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SkiaSharp;

namespace Pelritor.Engines.Pdf;

/// <summary>Pictures and PDFs to PDF: each to its own file, or all as the pages of one.</summary>
public sealed class PdfConverter : IConverter
{
    public string Id => "pdf";

    /// <summary>
    /// A null source has no category, so it is refused.
    /// </summary>
    public bool Accepts(FileFormat? source, Preset preset) =>
        source?.Category is FormatCategory.Image or FormatCategory.Pdf && preset.TargetFormat == "pdf";

    public EngineStatus Status() => EngineStatus.BuiltIn;

    public Task ConvertAsync(ConversionRequest request, CancellationToken cancellationToken) => Task.Run(() =>
    {
        using var document = new PdfDocument();
        foreach (var source in request.Sources)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A source whose format is not detected as PDF goes down the picture path.
            if (FormatRegistry.DetectFile(source)?.Category == FormatCategory.Pdf)
            {
                // Import mode is what lets these pages be added to another document.
                using var pdf = PdfReader.Open(source, PdfDocumentOpenMode.Import);
                foreach (var page in pdf.Pages)
                    document.AddPage(page);
            }
            else
            {
                AddPicture(document, source);
            }
        }
        document.Save(request.Output);
    }, cancellationToken);

    /// <summary>One page the size of the picture at 96 dots an inch.</summary>
    private static void AddPicture(PdfDocument document, string source)
    {
        using var bitmap = ImageFiles.Decode(source);
        // Pictures with transparency keep it as PNG; the others go in as JPEG.
        var opaque = bitmap.AlphaType == SKAlphaType.Opaque;
        using var data = bitmap.Encode(opaque ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 92);
        using var stream = new MemoryStream(data.ToArray());
        using var image = XImage.FromStream(stream);
        var page = document.AddPage();
        // 96 pixels an inch against 72 points: a 960 px wide picture makes a 720 pt page, ten
        // inches.
        page.Width = XUnit.FromPoint(bitmap.Width * 72d / 96);
        page.Height = XUnit.FromPoint(bitmap.Height * 72d / 96);
        using var graphics = XGraphics.FromPdfPage(page);
        // The picture fills the whole page.
        graphics.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
    }
}
