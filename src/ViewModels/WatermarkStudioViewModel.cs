/*
 * Drives a watermark preview: a preset editor holds the draft options, and each change to a
 * Watermark-prefixed editor property triggers a debounced render of a before/after image pair for
 * one page of the current source, either a blank A4 page or a loaded file. Source loads and
 * renders each keep their own generation counter and cancellation source, so only the newest
 * request of each kind may publish images, set errors or clear its pending flag. IsBusy stays true
 * while either a load or a render is outstanding. Dispose bumps both counters so in-flight work
 * drops its results.
 */
using System.ComponentModel;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Pelritor.App.Services;
using Pelritor.Core.Conversion;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;
using Pelritor.Engines.Watermarks;

namespace Pelritor.App.ViewModels;

public sealed partial class WatermarkStudioViewModel : ObservableObject, IDisposable
{
    public PresetEditorViewModel Editor { get; }
    /// <summary>
    /// Null when no render has succeeded yet or after SetError cleared both bitmaps.
    /// </summary>
    public Bitmap? PreviewImage => ShowBefore ? _before : _after;
    public bool CanApply => Editor.WatermarkError is null;

    private readonly ILocalizer _loc;
    private readonly WatermarkPreviewService _service;
    private WatermarkPreviewDocument _source = WatermarkPreviewDocument.A4();
    private CancellationTokenSource? _previewCancellation, _loadCancellation;
    private Bitmap? _before, _after;
    private bool _disposed;
    /// <summary>
    /// Each operation's finally sets IsBusy from the other kind's flag, so the indicator clears
    /// only when both are done.
    /// </summary>
    private bool _sourceLoading;
    private bool _renderPending;
    private int _previewGeneration;
    private int _sourceGeneration;
    /// <summary>
    /// Last viewport size, reused when zoom changes or a new frame arrives; defaults apply until
    /// the view calls FitPreview.
    /// </summary>
    private double _viewportWidth = 580, _viewportHeight = 480;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _previewError;
    [ObservableProperty] private string _sourceName = "A4";
    [ObservableProperty] private string _previewHint = "";
    [ObservableProperty] private string _previewDimensions = "";
    [ObservableProperty] private int _pageCount = 1;
    [ObservableProperty] private double _pageNumber = 1;
    [ObservableProperty] private bool _showBefore;
    [ObservableProperty] private double _zoomPercent = 100;
    [ObservableProperty] private double _previewWidth = 400;
    [ObservableProperty] private double _previewHeight = 565;

    public WatermarkStudioViewModel(WatermarkOptions initial, ILocalizer loc,
        WatermarkPreviewService? service = null)
    {
        _loc = loc;
        _service = service ?? new WatermarkPreviewService();
        Editor = new PresetEditorViewModel(new Preset
        {
            Name = loc["watermark.studio.title"],
            TargetFormat = "pdf",
            Watermark = initial.Clone()
        }, loc);
        PreviewHint = loc["watermark.preview.a4_hint"];
        Editor.PropertyChanged += OnEditorChanged;
    }

    /// <summary>
    /// The first render skips the debounce delay.
    /// </summary>
    public Task StartAsync() => RefreshAsync(false);

    private void OnEditorChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null PropertyName compares as not true, so a blanket change notification is ignored
        // too.
        if (e.PropertyName?.StartsWith("Watermark", StringComparison.Ordinal) != true) return;
        OnPropertyChanged(nameof(CanApply));
        _ = RefreshAsync();
    }

    public void FitPreview(double width, double height)
    {
        _viewportWidth = Math.Max(80, width);
        _viewportHeight = Math.Max(80, height);
        if (_after is null) return;
        // Example: viewport 580×480, bitmap 1190×1684, zoom 100 gives min(0.487, 0.285) = 0.285,
        // so 339×480; zoom 200 gives 678×960. The after bitmap's size is used even while
        // ShowBefore is on.
        var scale = Math.Min(_viewportWidth / _after.PixelSize.Width,
            _viewportHeight / _after.PixelSize.Height) * Math.Clamp(ZoomPercent, 50, 300) / 100;
        PreviewWidth = _after.PixelSize.Width * scale;
        PreviewHeight = _after.PixelSize.Height * scale;
    }

    public async Task LoadSourceAsync(string path)
    {
        if (_disposed) return;
        // Captured before the await and compared afterwards, so a newer load or UseA4Async makes
        // this one discard its document.
        var generation = ++_sourceGeneration;
        _loadCancellation?.Cancel();
        _loadCancellation?.Dispose();
        _loadCancellation = new CancellationTokenSource();
        var cancellation = _loadCancellation.Token;
        _sourceLoading = true;
        IsBusy = true;
        PreviewError = null;
        try
        {
            var document = await _service.OpenAsync(path, cancellation);
            // A stale load returns silently, and its finally also skips the flag reset because the
            // generation no longer matches.
            if (_disposed || generation != _sourceGeneration) return;
            _source = document;
            SourceName = document.Name;
            PageCount = document.PageCount;
            PageNumber = 1;
            PreviewHint = _loc[document.IsPdf ? "watermark.preview.pdf_hint" : "watermark.preview.image_hint"];
            // Render failures are handled inside RefreshAsync, not by the catch below.
            await RefreshAsync(false);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            if (!_disposed && generation == _sourceGeneration) SetError(ex);
        }
        finally
        {
            if (!_disposed && generation == _sourceGeneration)
            {
                _sourceLoading = false;
                // Busy clears only if no render is still pending.
                IsBusy = _renderPending;
            }
        }
    }

    public async Task UseA4Async()
    {
        if (_disposed) return;
        // The bump makes any in-flight load skip its finally, so _sourceLoading is reset here
        // directly.
        _sourceGeneration++;
        _loadCancellation?.Cancel();
        _sourceLoading = false;
        _source = WatermarkPreviewDocument.A4();
        SourceName = "A4";
        PageCount = 1;
        PageNumber = 1;
        PreviewHint = _loc["watermark.preview.a4_hint"];
        await RefreshAsync(false);
    }

    public async Task RefreshAsync(bool debounce = true)
    {
        if (_disposed) return;
        var generation = ++_previewGeneration;
        _previewCancellation?.Cancel();
        _previewCancellation?.Dispose();
        _previewCancellation = new CancellationTokenSource();
        var cancellation = _previewCancellation.Token;
        _renderPending = true;
        IsBusy = true;
        try
        {
            // A newer call cancels this delay through the token, and the resulting
            // OperationCanceledException is swallowed below.
            if (debounce) await Task.Delay(220, cancellation);
            if (_disposed || generation != _previewGeneration) return;
            // Thrown so an invalid draft goes through SetError, clearing the images and showing
            // the message.
            if (Editor.WatermarkError is not null)
                throw new InvalidDataException(Editor.WatermarkError);
            var options = Editor.GetWatermarkDraft();
            // PageNumber is 1-based; PageNumber 3 with PageCount 2 gives Clamp(2, 0, 1) = 1.
            var page = Math.Clamp((int)PageNumber - 1, 0, PageCount - 1);
            var frame = await _service.RenderAsync(_source, options, page, cancellation);
            if (_disposed || generation != _previewGeneration) return;
            using var beforeStream = new MemoryStream(frame.BeforePng, false);
            using var afterStream = new MemoryStream(frame.AfterPng, false);
            var before = new Bitmap(beforeStream);
            Bitmap after;
            // The old bitmaps stay in place until both new ones decode; if the second fails, the
            // first is disposed before rethrowing.
            try { after = new Bitmap(afterStream); }
            catch { before.Dispose(); throw; }
            _before?.Dispose();
            _after?.Dispose();
            _before = before;
            _after = after;
            // Example: "595.3 × 841.9 pt" for a PDF page, "px" for images.
            PreviewDimensions = $"{frame.LogicalWidth:0.#} × {frame.LogicalHeight:0.#} {(frame.IsPdf ? "pt" : "px")}";
            // A disabled watermark still renders, but the hint reuses the error slot.
            PreviewError = options.Enabled ? null : _loc["watermark.preview.disabled"];
            OnPropertyChanged(nameof(PreviewImage));
            // Re-fits using the new frame's pixel size.
            FitPreview(_viewportWidth, _viewportHeight);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            if (!_disposed && generation == _previewGeneration) SetError(ex);
        }
        finally
        {
            if (!_disposed && generation == _previewGeneration)
            {
                _renderPending = false;
                IsBusy = _sourceLoading;
            }
        }
    }

    private void SetError(Exception error)
    {
        _before?.Dispose();
        _after?.Dispose();
        _before = _after = null;
        OnPropertyChanged(nameof(PreviewImage));
        // ConversionException is localized through its ErrorKey; any other exception shows its raw
        // message.
        PreviewError = _loc["watermark.preview.error"] + " " + (error is ConversionException named ? _loc[named.ErrorKey] : error.Message);
    }

    public WatermarkOptions? ApplyDraft()
    {
        // Returns null when disposed or when the editor reports an error; Validate runs on the
        // fresh draft before it is handed out.
        if (_disposed || !CanApply) return null;
        var options = Editor.GetWatermarkDraft();
        options.Validate();
        return options;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Bumping both counters makes pending continuations skip publishing, error reporting and
        // their finally blocks.
        _previewGeneration++;
        _sourceGeneration++;
        Editor.PropertyChanged -= OnEditorChanged;
        _previewCancellation?.Cancel();
        _previewCancellation?.Dispose();
        _loadCancellation?.Cancel();
        _loadCancellation?.Dispose();
        _before?.Dispose();
        _after?.Dispose();
        _before = _after = null;
    }

    partial void OnPageNumberChanged(double value)
    {
        // Non-integer or out-of-range values are rewritten, and the assignment re-enters this
        // handler with the clamped value, which then refreshes; e.g. 2.6 with PageCount 3 becomes
        // 3.
        var clamped = Math.Clamp((int)Math.Round(value), 1, PageCount);
        if (Math.Abs(value - clamped) > 0.001)
            PageNumber = clamped;
        else
            _ = RefreshAsync();
    }

    partial void OnShowBeforeChanged(bool value) => OnPropertyChanged(nameof(PreviewImage));

    /// <summary>
    /// Only resizes the displayed image; no new render is requested.
    /// </summary>
    partial void OnZoomPercentChanged(double value) => FitPreview(_viewportWidth, _viewportHeight);
}
