using Avalonia.Controls;
using Avalonia.Interactivity;
using Pelritor.App.Services;
using Pelritor.App.ViewModels;

namespace Pelritor.App.Views;

/// <summary>
/// Standalone floating window for the file-preset editor, centered on its
/// owner. Save validates and applies the draft via
/// <see cref="PresetEditorViewModel.Apply"/>; Cancel just closes.
/// </summary>
public partial class PresetEditorWindow : Window
{
    /// <summary>
    /// True once Apply succeeded.
    /// </summary>
    public bool Saved { get; private set; }

    public PresetEditorWindow()
    {
        InitializeComponent();
        Motion.Track(this);
    }

    private void OnSave(object? sender, RoutedEventArgs e)
    {
        // A failed Apply or a missing view model keeps the window open with Saved still false.
        if (DataContext is not PresetEditorViewModel vm || !vm.Apply()) return;
        // Set before Close so the caller sees it when the dialog returns.
        Saved = true;
        Close(true);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(false);
}
