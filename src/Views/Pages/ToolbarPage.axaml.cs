using Avalonia.Controls;
using Avalonia.Interactivity;
using Pelritor.App.Services;
using Pelritor.App.ViewModels.Pages;

namespace Pelritor.App.Views.Pages;

/// <summary>The toolbar page; it opens the group editor and plays the preview's open animation.</summary>
public partial class ToolbarPage : UserControl
{
    public ToolbarPage()
    {
        InitializeComponent();
        AppearanceEditor.PreviewRequested += (_, _) => Preview.PlayOpenAnimation();
    }

    /// <summary>Edits the group of the clicked row, or a new group from the button below the list.</summary>
    private async void OnEditGroup(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ToolbarPageViewModel vm || TopLevel.GetTopLevel(this) is not Window owner) return;
        var (group, editor) = vm.EditGroup((sender as Control)?.DataContext as PaletteChip);
        if (await AppHost.Get<WindowService>().EditGroupAsync(editor, owner))
            vm.KeepGroup(group, editor);
    }
}
