using Pelritor.Core.Presets;

namespace Pelritor.Engines.Watermarks;

/// <summary>A page to preview a watermark on: a blank A4 page, a PDF or a picture.</summary>
public sealed class WatermarkPreviewDocument
{
    public static WatermarkPreviewDocument A4() => throw new NotImplementedException();

    public string Name { get; init; } = "A4";

    /// <summary>At least 1.</summary>
    public int PageCount { get; init; } = 1;

    public bool IsPdf { get; init; }
}

/// <summary>One page rendered without and with the watermark, in PNG; its size in pt for PDF and A4, in px for pictures.</summary>
public sealed record WatermarkPreviewFrame(byte[] BeforePng, byte[] AfterPng, double LogicalWidth, double LogicalHeight, bool IsPdf);

/// <summary>Renders the pages the watermark studio previews, with the watermark the outputs get.</summary>
public sealed class WatermarkPreviewService
{
    public Task<WatermarkPreviewDocument> OpenAsync(string path, CancellationToken cancellationToken) =>
        throw new NotImplementedException();

    public Task<WatermarkPreviewFrame> RenderAsync(WatermarkPreviewDocument source, WatermarkOptions options, int pageIndex0,
        CancellationToken cancellationToken) => throw new NotImplementedException();
}
