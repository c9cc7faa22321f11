/*
 * Code-behind for an Avalonia user control that opens native file pickers and passes each chosen
 * local path to the ToolbarPageViewModel found in its DataContext. Each handler returns early and
 * does nothing when that view model is absent, when its busy or permission flag refuses the
 * action, or when the control has no top level.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Pelritor.App.ViewModels.Pages;

namespace Pelritor.App.Controls;

/// <summary>
/// Binds to <see cref="ToolbarPageViewModel"/>'s appearance surface.
/// The file pickers stay local, while texture and theme files are handed
/// to the view model for import and export.
/// </summary>
public partial class QuickMenuAppearanceEditor : UserControl
{
    private static readonly FilePickerFileType TextureType = new("PNG / WebP")
    {
        Patterns = new[] { "*.png", "*.webp" }
    };

    private static readonly FilePickerFileType ThemeType = new("Hex File")
    {
        Patterns = new[] { "*.hexfile-theme", "*.zip" }
    };

    public QuickMenuAppearanceEditor() { InitializeComponent(); }

    /// <summary>
    /// Raised by the preview handler only; the host decides what a preview does.
    /// </summary>
    public event EventHandler? PreviewRequested;

    private ToolbarPageViewModel? Vm => DataContext as ToolbarPageViewModel;

    private void OnPreviewAnimation(object? sender, RoutedEventArgs e)
        => PreviewRequested?.Invoke(this, EventArgs.Empty);

    private async void OnImportTexture(object? sender, RoutedEventArgs e)
    {
        var vm = Vm;
        // The target layer comes from the clicked control's DataContext, so the button must sit
        // where it inherits a TextureLayerEditorViewModel; otherwise nothing happens.
        if (vm is null || vm.AppearanceBusy || sender is not Control { DataContext: TextureLayerEditorViewModel layer }) return;
        if (TopLevel.GetTopLevel(this) is not { } topLevel) return;
        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = new[] { TextureType }
        });
        // A cancelled picker yields an empty list, and TryGetLocalPath gives null for files
        // without a local path; either way no import runs.
        var path = files.FirstOrDefault()?.TryGetLocalPath();
        if (path is not null)
            await vm.ImportAppearanceTextureAsync(layer, path);
    }

    private async void OnExportTheme(object? sender, RoutedEventArgs e)
    {
        var vm = Vm;
        // Export is gated on CanManageAppearanceTheme rather than AppearanceBusy, unlike both
        // imports.
        if (vm is null || !vm.CanManageAppearanceTheme) return;
        if (TopLevel.GetTopLevel(this) is not { } topLevel) return;
        var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = "HexFile-theme.hexfile-theme",
            DefaultExtension = "hexfile-theme",
            FileTypeChoices = new[] { ThemeType }
        });
        // Cancelling the save dialog gives a null file, so nothing is exported.
        var path = file?.TryGetLocalPath();
        if (path is not null)
            await vm.ExportAppearanceThemeAsync(path);
    }

    private async void OnImportTheme(object? sender, RoutedEventArgs e)
    {
        var vm = Vm;
        if (vm is null || vm.AppearanceBusy) return;
        if (TopLevel.GetTopLevel(this) is not { } topLevel) return;
        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = new[] { ThemeType }
        });
        var path = files.FirstOrDefault()?.TryGetLocalPath();
        if (path is not null)
            await vm.ImportAppearanceThemeAsync(path);
    }
}
