using Pelritor.Core.Conversion;
using Pelritor.Core.Presets;
using Pelritor.Engines.Images;
using PDFtoImage;
using PDFtoImage.Exceptions;
using SkiaSharp;

namespace Pelritor.Engines.Watermarks;

// PDFtoImage marks its calls for the systems PDFium ships for, which include every one this program runs on.
#pragma warning disable CA1416

/// <summary>A page to preview a watermark on: a blank A4 page, a PDF or a picture.</summary>
public sealed class WatermarkPreviewDocument
{
    public static WatermarkPreviewDocument A4() => new();

    public string Name { get; init; } = "A4";

    /// <summary>At least 1.</summary>
    public int PageCount { get; init; } = 1;

    public bool IsPdf { get; init; }

    /// <summary>The PDF or picture file; null for the A4 page. The document holds no native handle.</summary>
    internal string? Path { get; init; }

    /// <summary>A PDF's bytes, read once when it is opened.</summary>
    internal byte[]? Pdf { get; init; }
}

/// <summary>One page rendered without and with the watermark, in PNG; its size in pt for PDF and A4, in px for pictures.</summary>
public sealed record WatermarkPreviewFrame(byte[] BeforePng, byte[] AfterPng, double LogicalWidth, double LogicalHeight, bool IsPdf);

/// <summary>Renders the pages the watermark studio previews, with the watermark the outputs get.</summary>
public sealed class WatermarkPreviewService
{
    /// <summary>Pixels on the long side of a rendered A4 or PDF page.</summary>
    private const double PageLongSide = 1400;

    /// <summary>Pictures longer than this, in pixels, are previewed scaled down to it.</summary>
    private const int PictureLongSide = 2400;

    public Task<WatermarkPreviewDocument> OpenAsync(string path, CancellationToken cancellationToken) => Task.Run(() =>
    {
        var name = Path.GetFileName(path);
        switch (Path.GetExtension(path).ToLowerInvariant())
        {
            case ".pdf":
                try
                {
                    var pdf = File.ReadAllBytes(path);
                    return new WatermarkPreviewDocument { Name = name, IsPdf = true, Path = path, Pdf = pdf, PageCount = Conversion.GetPageCount(pdf) };
                }
                catch (PdfException)
                {
                    throw new InvalidDataException($"{name} cannot be read as a PDF.");
                }
            case ".png" or ".jpg" or ".jpeg" or ".webp" or ".bmp" or ".tif" or ".tiff":
                try
                {
                    ImageFiles.Decode(path).Dispose();
                }
                catch (ConversionException)
                {
                    throw new InvalidDataException($"{name} cannot be read as a picture.");
                }
                return new WatermarkPreviewDocument { Name = name, Path = path };
            default:
                throw new NotSupportedException($"{name} cannot be previewed: choose a PDF or a PNG, JPEG, WebP, BMP or TIFF picture.");
        }
    }, cancellationToken);

    public Task<WatermarkPreviewFrame> RenderAsync(WatermarkPreviewDocument source, WatermarkOptions options, int pageIndex,
        CancellationToken cancellationToken) => Task.Run(() =>
    {
        var (page, width, height) = source.Path is null ? BlankA4()
            : source.IsPdf ? PdfPage(source.Pdf!, pageIndex)
            : Picture(source.Path);
        using (page)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var before = Png(page);
            var inPoints = source.Path is null || source.IsPdf;
            if (!options.Enabled)
                return new WatermarkPreviewFrame(before, before, width, height, inPoints);
            using var marked = WatermarkRenderer.Drawn(page, width, height, options);
            cancellationToken.ThrowIfCancellationRequested();
            return new WatermarkPreviewFrame(before, Png(marked), width, height, inPoints);
        }
    }, cancellationToken);

    private static (SKBitmap Page, double Width, double Height) BlankA4()
    {
        const double width = 595, height = 842;
        var page = new SKBitmap((int)Math.Round(width * PageLongSide / height), (int)PageLongSide);
        page.Erase(SKColors.White);
        return (page, width, height);
    }

    private static (SKBitmap Page, double Width, double Height) PdfPage(byte[] pdf, int index)
    {
        var size = Conversion.GetPageSize(pdf, index);
        var dpi = (int)Math.Round(72 * PageLongSide / Math.Max(size.Width, size.Height));
        return (Conversion.ToImage(pdf, index, options: new RenderOptions(Dpi: dpi)), size.Width, size.Height);
    }

    private static (SKBitmap Page, double Width, double Height) Picture(string path)
    {
        var picture = ImageFiles.Decode(path);
        var (width, height) = (picture.Width, picture.Height);
        var shrink = (double)PictureLongSide / Math.Max(width, height);
        if (shrink >= 1) return (picture, width, height);
        using (picture)
        {
            var info = new SKImageInfo((int)Math.Round(width * shrink), (int)Math.Round(height * shrink));
            return (picture.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)), width, height);
        }
    }

    private static byte[] Png(SKBitmap bitmap)
    {
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
