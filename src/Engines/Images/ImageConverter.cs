/*
 * Decodes the first source picture, lays the preset's watermark on it and encodes it to JPEG, WebP
 * or PNG at the preset's quality, writing over any file at the output path.
 */
using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Models;
using Pelritor.Core.Presets;
using Pelritor.Engines.Watermarks;
using SkiaSharp;

namespace Pelritor.Engines.Images;

/// <summary>Pictures to JPG, PNG or WebP, at the preset's quality.</summary>
public sealed class ImageConverter : IConverter
{
    public string Id => "images";

    public bool Accepts(FileFormat? source, Preset preset) =>
        source?.Category == FormatCategory.Image && preset.TargetFormat is "jpg" or "png" or "webp";

    public EngineStatus Status() => EngineStatus.BuiltIn;

    public Task ConvertAsync(ConversionRequest request, CancellationToken cancellationToken) => Task.Run(() =>
    {
        // Only JPEG is flagged for flattening, since it holds no transparency; any other target
        // falls to PNG.
        var (format, opaque) = request.Preset.TargetFormat switch
        {
            "jpg" => (SKEncodedImageFormat.Jpeg, true),
            "webp" => (SKEncodedImageFormat.Webp, false),
            _ => (SKEncodedImageFormat.Png, false)
        };
        using var decoded = WatermarkRenderer.Apply(ImageFiles.Decode(request.Sources[0]), request.Preset.Watermark);
        using var flat = opaque ? ImageFiles.Flatten(decoded) : null;
        // Quality is clamped, so 0 becomes 1 and 150 becomes 100; flat is null except for JPEG.
        using var data = (flat ?? decoded).Encode(format, Math.Clamp(request.Preset.Quality, 1, 100));
        using var output = File.Create(request.Output);
        data.SaveTo(output);
    }, cancellationToken);
}
