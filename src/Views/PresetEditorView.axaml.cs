/*
 * Code-behind for the preset editor body: each click handler takes the PresetEditorViewModel from
 * DataContext and the hosting top level, opens a dialog or picker, and writes the chosen value
 * back into the view model. A handler returns without acting when the DataContext is not that view
 * model or the control has no top level.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Pelritor.App.Services;
using Pelritor.App.ViewModels;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;

namespace Pelritor.App.Views;

/// <summary>
/// Body of the dedicated preset editor window, bound to
/// <see cref="Pelritor.App.ViewModels.PresetEditorViewModel"/>; the window's
/// own Save / Cancel buttons sit below it.
/// </summary>
public partial class PresetEditorView : UserControl
{
    public PresetEditorView()
    {
        InitializeComponent();
    }

    private async void OnEditWatermark(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not PresetEditorViewModel vm) return;
        var window = TopLevel.GetTopLevel(this) as Window;
        if (window is null) return;

        var result = await new WatermarkStudioWindow
        {
            DataContext = new WatermarkStudioViewModel(vm.GetWatermarkDraft(), AppHost.Get<ILocalizer>())
        }.ShowDialog<WatermarkOptions?>(window);
        // Apply the edited options only if the dialog returned some and this view still has the
        // same view model and window as when it opened, so a draft is not written into a view
        // model swapped out or detached meanwhile.
        if (result is not null && DataContext == vm && TopLevel.GetTopLevel(this) == window)
            vm.SetWatermarkDraft(result);
    }

    private async void OnBrowseWatermarkLogo(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not PresetEditorViewModel vm) return;
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel is null) return;
        var file = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("PNG / JPG / WebP / BMP / TIFF") { Patterns = ["*.png", "*.jpg", "*.jpeg", "*.webp", "*.bmp", "*.tif", "*.tiff"] }]
        });
        // A cancelled picker gives an empty list and a file with no local path gives null; either
        // way the logo path stays unchanged.
        var selected = file.FirstOrDefault()?.TryGetLocalPath();
        if (selected is not null) vm.WatermarkLogoPath = selected;
    }

    private async void OnBrowseFolder(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not PresetEditorViewModel vm) return;
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel is null) return;
        var folder = (await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            AllowMultiple = false
        })).FirstOrDefault()?.TryGetLocalPath();
        if (folder is not null) vm.CustomFolder = folder;
    }
}
