using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Platform.Storage;
using Pelritor.App.Services;
using Pelritor.App.ViewModels.Pages;
using Pelritor.Core.Localization;

namespace Pelritor.App.Views.Pages;

/// <summary>The engines page: the tool packages, the converters' order and the LibreOffice choices.</summary>
public partial class EnginesPage : UserControl
{
    public EnginesPage()
    {
        InitializeComponent();
    }

    private void OnOpenSetup(object? sender, RoutedEventArgs e) => AppHost.Get<WindowService>().ShowEngineSetup();

    /// <summary>The answer to the Remove button's flyout, which closes with it.</summary>
    private void OnRemoveConfirmed(object? sender, RoutedEventArgs e)
    {
        // The sender sits inside the flyout, so its logical ancestor Button is the Remove button,
        // whose DataContext is the package row.
        var remove = (sender as Control)?.FindLogicalAncestorOfType<Button>();
        remove?.Flyout?.Hide();
        // A failed removal shows a notice. A successful one passes null, which clears any earlier
        // notice.
        if (DataContext is EnginesPageViewModel page && remove?.DataContext is EngineAddonViewModel addon)
            ShowNotice(page.Remove(addon.State) ? null : AppHost.Get<ILocalizer>().Format("engines.remove_failed", addon.State.Display));
    }

    private async void OnUseOwnCopy(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not EnginesPageViewModel page || (sender as Control)?.DataContext is not EngineAddonViewModel addon
            || TopLevel.GetTopLevel(this) is not { } topLevel) return;
        var loc = AppHost.Get<ILocalizer>();
        // Only the first chosen folder is used. A cancelled picker, or a folder with no local
        // path, gives null and changes nothing.
        var folder = (await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = loc.Format("engines.own_copy.pick", addon.State.Display)
        })).FirstOrDefault()?.TryGetLocalPath();
        if (folder is not null)
            ShowNotice(page.UseOwnCopy(addon.State, folder) ? null : loc.Format("engines.own_copy.invalid", addon.State.Display, folder));
    }

    private void OnStopUsingOwnCopy(object? sender, RoutedEventArgs e)
    {
        if (DataContext is EnginesPageViewModel page && (sender as Control)?.DataContext is EngineAddonViewModel addon)
            page.StopUsingOwnCopy(addon.State);
    }

    private void ShowNotice(string? text)
    {
        Notice.Text = text;
        // Null text hides the notice as well as emptying it.
        Notice.IsVisible = text is not null;
    }
}
