using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Pelritor.App.ViewModels;
using Pelritor.Core.Presets;
using System;
using System.Linq;

namespace Pelritor.App.Views;

public partial class WatermarkStudioWindow : Window
{
    private bool _initializing = true;

    public WatermarkStudioWindow()
    {
        InitializeComponent();
        Services.Motion.Track(this);
        Opened += async (_, _) =>
        {
            var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
            if (screen is not null)
            {
                // Working area is in device pixels; dividing by Scaling gives the logical units
                // that Width and Height use, less a margin for frame and taskbar. At 1920 by 1080
                // and 1.5 scaling this gives 1248 by 672.
                var usableWidth = screen.WorkingArea.Width / screen.Scaling - 32;
                var usableHeight = screen.WorkingArea.Height / screen.Scaling - 48;
                // The minimum only ever shrinks, never below 320 by 240, so a small screen cannot
                // force the window larger than its usable area.
                MinWidth = Math.Min(MinWidth, Math.Max(320, usableWidth));
                MinHeight = Math.Min(MinHeight, Math.Max(240, usableHeight));
                Width = Math.Min(Width, usableWidth);
                Height = Math.Min(Height, usableHeight);
            }
            ArrangeWorkspace();
            // Startup runs after the first arrangement, so the view model starts once the window
            // has been sized for the screen.
            if (DataContext is WatermarkStudioViewModel vm) await vm.StartAsync();
            // StartAsync may outlast the window; focus and the posted callback run only while it
            // is still shown.
            if (IsVisible)
            {
                StudioEnabledToggle.Focus();
                // Once pending layout passes have run, scroll the controls back to
                // the top and stop suppressing bring-into-view requests.
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    if (IsVisible) ControlsPane.ScrollToHome();
                    _initializing = false;
                }, Avalonia.Threading.DispatcherPriority.Background);
            }
        };
        SizeChanged += (_, _) => ArrangeWorkspace();
        PreviewViewport.SizeChanged += (_, _) => FitPreview();
        ControlsPane.AddHandler(RequestBringIntoViewEvent, (_, e) =>
        {
            // Bring-into-view requests are swallowed only until the posted callback clears the
            // flag, so focusing the toggle and the first layouts cannot scroll the controls pane
            // away from the top.
            if (_initializing) e.Handled = true;
        }, RoutingStrategies.Direct | RoutingStrategies.Bubble, handledEventsToo: false);
        // The view model is disposed when the window closes, whether by Apply, Cancel or the
        // frame.
        Closed += (_, _) => (DataContext as WatermarkStudioViewModel)?.Dispose();
    }

    private void ArrangeWorkspace()
    {
        if (Workspace is null) return;
        // Below 600 logical pixels of height the chrome tightens and the hint and source detail
        // lines are hidden to leave room for the preview.
        var compactHeight = ClientSize.Height < 600;
        StudioHeader.Padding = compactHeight ? new Avalonia.Thickness(16, 8) : new Avalonia.Thickness(24, 18);
        StudioTitle.FontSize = compactHeight ? 20 : 24;
        StudioHint.IsVisible = !compactHeight;
        SourceDimensions.IsVisible = !compactHeight;
        SourceLimitHint.IsVisible = !compactHeight;
        Workspace.Margin = compactHeight ? new Avalonia.Thickness(16, 8) : new Avalonia.Thickness(20, 16);
        SourceToolbar.Margin = new Avalonia.Thickness(0, 0, 0, compactHeight ? 4 : 10);
        SourceDetails.Margin = new Avalonia.Thickness(0, 0, 0, compactHeight ? 4 : 10);
        PreviewFooter.Margin = new Avalonia.Thickness(0, compactHeight ? 4 : 10, 0, 0);
        PreviewCanvas.Padding = new Avalonia.Thickness(compactHeight ? 8 : 16);
        ActionsFooter.Padding = compactHeight ? new Avalonia.Thickness(16, 8) : new Avalonia.Thickness(20, 12);
        ChooseSourceButton.Margin = new Avalonia.Thickness(0, 0, 8, compactHeight ? 0 : 6);
        A4SourceButton.Margin = new Avalonia.Thickness(0, 0, 12, compactHeight ? 0 : 6);
        PageSelector.Margin = new Avalonia.Thickness(0, 0, 0, compactHeight ? 0 : 6);
        PageNumberField.Width = compactHeight ? 80 : 110;
        if (compactHeight)
        {
            PageNumberField.MinWidth = 80;
            PageNumberField.Height = 30;
        }
        else
        {
            // Clearing rather than setting restores the values from styles or markup when the
            // window grows again.
            PageNumberField.ClearValue(MinWidthProperty);
            PageNumberField.ClearValue(HeightProperty);
        }
        foreach (var button in new[] { ChooseSourceButton, A4SourceButton, BeforeButton, AfterButton, FitButton })
        {
            if (compactHeight)
            {
                button.MinHeight = button.Height = 30;
                button.Padding = new Avalonia.Thickness(10, 4);
            }
            else
            {
                button.ClearValue(MinHeightProperty);
                button.ClearValue(HeightProperty);
                button.ClearValue(PaddingProperty);
            }
        }
        var compact = ClientSize.Width < 700;
        // Under 700 wide there is one column and the controls and preview share it, swapped by the
        // compact toggle; from 700 up the controls get 280, or 340 at 1000 and above, with a 20
        // gap.
        Workspace.ColumnDefinitions = ColumnDefinitions.Parse(compact ? "*" : ClientSize.Width < 1000 ? "280,20,*" : "340,20,*");
        Workspace.RowDefinitions = RowDefinitions.Parse("*");
        Grid.SetColumn(PreviewPane, compact ? 0 : 2);
        Grid.SetRow(PreviewPane, 0);
        CompactControlsToggle.IsVisible = compact;
        // Outside compact mode both panes always show; inside it exactly one does, chosen by the
        // toggle's checked state.
        ControlsPane.IsVisible = !compact || CompactControlsToggle.IsChecked == true;
        PreviewPane.IsVisible = !compact || CompactControlsToggle.IsChecked != true;
        FitPreview();
    }
    private void FitPreview()
    {
        // Padding of 20 is taken off the viewport, with a floor of 80 in each direction so a
        // collapsed or hidden preview still passes a usable size.
        if (DataContext is WatermarkStudioViewModel vm)
            vm.FitPreview(Math.Max(80, PreviewViewport.Bounds.Width - 20), Math.Max(80, PreviewViewport.Bounds.Height - 20));
    }
    private async void OnBrowseSource(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not WatermarkStudioViewModel vm) return;
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("PDF / PNG / JPG / WebP / BMP / TIFF") { Patterns = ["*.pdf", "*.png", "*.jpg", "*.jpeg", "*.webp", "*.bmp", "*.tif", "*.tiff"] }]
        });
        // The window may have been closed while the picker was open; act only
        // while it is still visible.
        if (IsVisible && files.FirstOrDefault()?.TryGetLocalPath() is { } path)
            await vm.LoadSourceAsync(path);
    }
    private async void OnBrowseLogo(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not WatermarkStudioViewModel vm) return;
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("PNG / JPG / WebP / BMP / TIFF")
            {
                Patterns = ["*.png", "*.jpg", "*.jpeg", "*.webp", "*.bmp", "*.tif", "*.tiff"]
            }]
        });
        // Only a local path is taken; picked items without one are ignored.
        if (IsVisible && files.FirstOrDefault()?.TryGetLocalPath() is { } path)
            vm.Editor.WatermarkLogoPath = path;
    }
    private void OnRemoveLogo(object? sender, RoutedEventArgs e)
    {
        // An empty path removes the logo.
        if (DataContext is WatermarkStudioViewModel vm) vm.Editor.WatermarkLogoPath = "";
    }
    private void OnColor(object? sender, RoutedEventArgs e)
    {
        // Each colour button carries its colour as a string Tag; other senders are ignored.
        if (DataContext is WatermarkStudioViewModel vm &&
            sender is Button { Tag: string color })
            vm.Editor.WatermarkColor = color;
    }
    private async void OnA4(object? sender, RoutedEventArgs e)
    { if (DataContext is WatermarkStudioViewModel vm) await vm.UseA4Async(); }
    private void OnBefore(object? sender, RoutedEventArgs e)
    { if (DataContext is WatermarkStudioViewModel vm) vm.ShowBefore = true; }
    private void OnAfter(object? sender, RoutedEventArgs e)
    { if (DataContext is WatermarkStudioViewModel vm) vm.ShowBefore = false; }
    private void OnFit(object? sender, RoutedEventArgs e)
    {
        // Zoom is reset to 100 before refitting the preview to the viewport.
        if (DataContext is WatermarkStudioViewModel vm) { vm.ZoomPercent = 100; FitPreview(); }
    }
    private void OnToggleCompactControls(object? sender, RoutedEventArgs e) => ArrangeWorkspace();
    private void OnApply(object? sender, RoutedEventArgs e)
    {
        // The window stays open when ApplyDraft returns null; otherwise the options become the
        // dialog result.
        if (DataContext is WatermarkStudioViewModel vm && vm.ApplyDraft() is { } options)
            Close(options);
    }
    /// <summary>
    /// A null result tells the caller nothing was applied.
    /// </summary>
    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);
}
