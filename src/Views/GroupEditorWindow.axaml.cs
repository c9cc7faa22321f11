using Avalonia.Controls;
using Avalonia.Interactivity;
using Pelritor.App.Services;
using Pelritor.App.ViewModels;

namespace Pelritor.App.Views;

/// <summary>
/// The modal group editor, centred on its owner. Apply writes the group through
/// <see cref="GroupEditorViewModel.Apply"/>; Delete asks first, then deletes it; both close with true.
/// </summary>
public partial class GroupEditorWindow : Window
{
    public GroupEditorWindow()
    {
        InitializeComponent();
        Motion.Track(this);
    }

    private void OnApply(object? sender, RoutedEventArgs e)
    {
        if (DataContext is GroupEditorViewModel vm && vm.Apply())
            Close(true);
    }

    private void OnDelete(object? sender, RoutedEventArgs e) => (DeleteConfirmation.IsVisible, Actions.IsVisible) = (true, false);

    private void OnKeepGroup(object? sender, RoutedEventArgs e) => (DeleteConfirmation.IsVisible, Actions.IsVisible) = (false, true);

    private void OnConfirmDelete(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not GroupEditorViewModel vm) return;
        vm.Delete();
        Close(true);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(false);
}
