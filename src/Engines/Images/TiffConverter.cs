/*
 * Writes each source, in order, as one page of a TIFF at the output path. Every picture is
 * decoded, watermarked, read back as 8-bit RGBA and written row by row under a fresh set of tags,
 * and each page is then closed.
 */
using BitMiracle.LibTiff.Classic;
using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Models;
using Pelritor.Core.Presets;
using Pelritor.Engines.Watermarks;
using SkiaSharp;

namespace Pelritor.Engines.Images;

/// <summary>Pictures to TIFF: each to its own file, or all as the pages of one.</summary>
public sealed class TiffConverter : IConverter
{
    public string Id => "tiff";

    public bool Accepts(FileFormat? source, Preset preset) =>
        source?.Category == FormatCategory.Image && preset.TargetFormat == "tiff";

    public EngineStatus Status() => EngineStatus.BuiltIn;

    public Task ConvertAsync(ConversionRequest request, CancellationToken cancellationToken) => Task.Run(() =>
    {
        using var tiff = Tiff.Open(request.Output, "w") ?? throw new IOException("Cannot write " + request.Output);
        for (var page = 0; page < request.Sources.Count; page++)
        {
            // Checked before each page, so a long batch stops between pages.
            cancellationToken.ThrowIfCancellationRequested();
            using var decoded = WatermarkRenderer.Apply(ImageFiles.Decode(request.Sources[page]), request.Preset.Watermark);
            // TIFF's extra sample is unassociated alpha, so the colours are read back unpremultiplied.
            using var bitmap = new SKBitmap(new SKImageInfo(decoded.Width, decoded.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            // ReadPixels converts into the target's colour and alpha type: a half-transparent red
            // held premultiplied as 128,0,0,128 reads back as 255,0,0,128.
            using (var image = SKImage.FromBitmap(decoded))
                image.ReadPixels(bitmap.PeekPixels());
            tiff.SetField(TiffTag.IMAGEWIDTH, bitmap.Width);
            tiff.SetField(TiffTag.IMAGELENGTH, bitmap.Height);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, 4);
            tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
            tiff.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.UNASSALPHA });
            tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
            tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
            tiff.SetField(TiffTag.ROWSPERSTRIP, bitmap.Height);
            tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
            // Pages count from zero: three sources give pages 0, 1 and 2, each of 3.
            tiff.SetField(TiffTag.PAGENUMBER, page, request.Sources.Count);
            var pixels = bitmap.Bytes;
            var stride = bitmap.RowBytes;
            var row = new byte[bitmap.Width * 4];
            for (var y = 0; y < bitmap.Height; y++)
            {
                // A row in the bitmap may be padded past width times four bytes, so each is copied
                // out at its exact length.
                Buffer.BlockCopy(pixels, y * stride, row, 0, row.Length);
                tiff.WriteScanline(row, y);
            }
            // Closes this page's directory; the next page starts a new one, so every tag is set
            // again.
            tiff.WriteDirectory();
        }
    }, cancellationToken);
}
