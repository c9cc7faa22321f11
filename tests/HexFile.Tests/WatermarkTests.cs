/*
 * Checks the watermark's placement geometry, conversions that stamp it into their output, and the
 * preview service. Mark builds enabled options with two-line text at 60 opacity, which each test
 * adjusts through a callback. Picture writes a solid-colour PNG into this test's folder.
 * ConvertAndRead runs a stored preset with the given watermark through ConversionService, waits
 * for the job, and decodes its single output, rendering the first page when the output is a PDF.
 * Pixel tests compare an unmarked and a marked run of the same source.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Pelritor.App.Services;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;
using Pelritor.Engines.Images;
using Pelritor.Engines.Watermarks;
using PDFtoImage;
using PdfSharp.Pdf;
using SkiaSharp;

namespace Pelritor.App.Tests;

// PDFtoImage marks its calls for the systems PDFium ships for, which include the ones the tests run on.
#pragma warning disable CA1416

/// <summary>The watermark's layout, its preview, and the outputs that carry it.</summary>
public class WatermarkTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory("hexfile-watermark-").FullName;

    private static WatermarkOptions Mark(Action<WatermarkOptions>? change = null)
    {
        var options = new WatermarkOptions { Enabled = true, Text = "DRAFT\nCOPY", Opacity = 60 };
        change?.Invoke(options);
        return options;
    }

    private string Picture(string name, SKColor color, int width = 300, int height = 200)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(color);
        var path = Path.Combine(_folder, name);
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    private async Task<SKBitmap> ConvertAndRead(string source, string presetId, WatermarkOptions watermark, string folder)
    {
        // The watermark is set on the result of Clone, not on the preset found in the store.
        var preset = AppHost.Get<UserDataStore>().FindPreset(presetId)!.Clone();
        preset.Watermark = watermark;
        var view = AppHost.Get<ConversionService>().Start([source], preset, Path.Combine(_folder, folder));
        // The job gets at most three minutes; RunJobs then drains work queued on the UI thread
        // before the output path is read.
        await view.Job.Completion.WaitAsync(TimeSpan.FromMinutes(3));
        Dispatcher.UIThread.RunJobs();
        var output = view.Job.Files.Single().OutputPath!;
        // PDF outputs are rendered to a bitmap through PDFtoImage, page 0; other outputs are
        // decoded as images.
        return output.EndsWith(".pdf") ? Conversion.ToImage(File.ReadAllBytes(output), 0) : ImageFiles.Decode(output);
    }

    [Fact]
    public void TheLayoutPlacesRotatesAndTilesTheMark()
    {
        // On 1000 × 500 with a 10 % margin the inner area runs from (100, 50) to (900, 450).
        WatermarkLayout Layout(Action<WatermarkOptions> change) => WatermarkLayout.Compute(1000, 500, Mark(change), null);
        var topLeft = Layout(o => (o.Rotation, o.Margin, o.Position) = (0, 10, WatermarkPosition.TopLeft));
        var bottomRight = Layout(o => (o.Rotation, o.Margin, o.Position) = (0, 10, WatermarkPosition.BottomRight));
        var (size, first, last) = (topLeft.Size, topLeft.Placements.Single().Centre, bottomRight.Placements.Single().Centre);
        // With no rotation the bounding box equals the mark's size, so the corner placements sit
        // half a size in from the inner area's corners.
        Assert.Equal(400, size.Width, 0.5);
        Assert.Equal(size, topLeft.Box);
        Assert.Equal(new SKPoint(100 + size.Width / 2, 50 + size.Height / 2), first);
        Assert.Equal(new SKPoint(900 - size.Width / 2, 450 - size.Height / 2), last);
        // With an absolute size, the result keeps the 2:1 shape of the 40 × 20 size passed in.
        Assert.Equal(new SKSize(100, 50), WatermarkLayout.Compute(1000, 500, Mark(o => (o.UseRelativeSize, o.FontSize) = (false, 50)), new SKSizeI(40, 20)).Size);

        var tiled = Layout(o => (o.Rotation, o.Tile, o.RelativeSize) = (-30, true, 20));
        var box = tiled.Box;
        // A rotated mark's bounding box is larger than its unrotated size on both axes.
        Assert.True(box.Width > tiled.Size.Width && box.Height > tiled.Size.Height);
        Assert.All(tiled.Placements, placement => Assert.Equal(-30, placement.Rotation));
        // The tile grid includes the single placement the same mark gets without tiling.
        Assert.Contains(Layout(o => (o.Rotation, o.RelativeSize) = (-30, 20)).Placements.Single(), tiled.Placements);
        // The copies reach each edge of the page but for a gap of at most half a box.
        Assert.True(tiled.Placements.Min(p => p.Centre.X) <= box.Width && tiled.Placements.Max(p => p.Centre.X) >= 1000 - box.Width);
        Assert.True(tiled.Placements.Min(p => p.Centre.Y) <= box.Height && tiled.Placements.Max(p => p.Centre.Y) >= 500 - box.Height);
    }

    [AvaloniaTheory]
    [InlineData("to-png")]
    [InlineData("to-pdf")]
    public async Task AConvertedPictureCarriesTheTextMark(string presetId)
    {
        var source = Picture("page.png", SKColors.White);

        // A default WatermarkOptions is the unmarked baseline for the same source and preset.
        using var plain = await ConvertAndRead(source, presetId, new WatermarkOptions(), "plain");
        using var marked = await ConvertAndRead(source, presetId, Mark(), "marked");

        Assert.Equal(plain.Width, marked.Width);
        var changed = Enumerable.Range(0, plain.Width * plain.Height)
            .Count(i => plain.GetPixel(i % plain.Width, i / plain.Width) != marked.GetPixel(i % plain.Width, i / plain.Width));
        // More than one pixel in fifty must differ; for 300 × 200 that is over 1200 pixels.
        Assert.True(changed > plain.Width * plain.Height / 50, $"{changed} pixels changed");
    }

    [AvaloniaFact]
    public async Task ALogoIsDrawnInTheMiddleOfATiff()
    {
        var logo = Picture("logo.png", SKColors.Red, 40, 20);

        using var output = await ConvertAndRead(Picture("photo.png", SKColors.White), "to-tiff",
            Mark(o => (o.LogoPath, o.Opacity, o.Rotation) = (logo, 100, 0)), "logo");

        // 40 % of 300 px wide and half as high, in the middle.
        Assert.Equal(SKColors.Red, output.GetPixel(150, 100));
        // A 120 × 60 logo centred at (150, 100) spans x 90–210 and y 70–130, so (95, 75) is inside
        // and (85, 100) is outside.
        Assert.Equal(SKColors.Red, output.GetPixel(150 - 55, 100 - 25));
        Assert.Equal(SKColors.White, output.GetPixel(150 - 65, 100));
    }

    [Fact]
    public async Task ThePreviewShowsTheMarkOnlyWhenEnabled()
    {
        var service = new WatermarkPreviewService();
        var cancellation = TestContext.Current.CancellationToken;
        var pdf = Path.Combine(_folder, "two.pdf");
        // PdfSharp writes a two-page blank PDF for the preview to open.
        using (var document = new PdfDocument())
        {
            document.AddPage();
            document.AddPage();
            document.Save(pdf);
        }
        // A text file with a picture extension must make OpenAsync throw InvalidDataException.
        File.WriteAllText(Path.Combine(_folder, "broken.png"), "not a picture");

        var twoPages = await service.OpenAsync(pdf, cancellation);
        var picture = await service.OpenAsync(Picture("page.png", SKColors.White), cancellation);
        await Assert.ThrowsAsync<InvalidDataException>(() => service.OpenAsync(Path.Combine(_folder, "broken.png"), cancellation));

        Assert.Equal(2, twoPages.PageCount);
        // The A4 preview and the PDF pages are 595 units wide, the A4 width in points; the
        // picture's width is its 300 pixels.
        foreach (var (document, width) in new[] { (WatermarkPreviewDocument.A4(), 595), (picture, 300), (twoPages, 595) })
        {
            // The enabled render uses the last page and the disabled one the first, so both ends
            // of a multi-page document are covered.
            var on = await service.RenderAsync(document, Mark(), document.PageCount - 1, cancellation);
            var off = await service.RenderAsync(document, Mark(o => o.Enabled = false), 0, cancellation);
            Assert.Equal(width, on.LogicalWidth, 0.5);
            Assert.NotEqual(on.BeforePng, on.AfterPng);
            // With the mark disabled, the before and after images are byte-for-byte equal.
            Assert.Equal(off.BeforePng, off.AfterPng);
        }
    }
}
