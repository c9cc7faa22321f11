using System;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using Pelritor.App.Services;
using Pelritor.App.ViewModels.Pages;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;
using Microsoft.Extensions.Logging;

namespace Pelritor.App.Views.Pages;

public partial class HomePage : UserControl
{
    /// <summary>
    /// Set to 1 on the first drag-enter by any HomePage instance, so the drag log line is written
    /// once per process, not once per page.
    /// </summary>
    private static int _dragEnterLogged;

    public HomePage()
    {
        InitializeComponent();
        AttachDrop(DropZone);
        AttachDrop(SelectedDropZone);
    }

    private void AttachDrop(Border zone)
    {
        DragDrop.AddDragEnterHandler(zone, (_, e) =>
        {
            var canDrop = DraggedFiles.Offered(e.DataTransfer) &&
                          DataContext is HomePageViewModel vm && vm.CanEditSelection;
            zone.Classes.Set("over", canDrop);
            e.DragEffects = canDrop ? DragDropEffects.Copy : DragDropEffects.None;
            // Interlocked.Exchange returns the previous value, so only the call that flips 0 to 1
            // logs.
            if (Interlocked.Exchange(ref _dragEnterLogged, 1) == 0)
            {
                AppHost.Get<ILogger<HomePage>>().LogInformation(
                    "First drag over the drop zone (files: {Files})", canDrop);
            }
        });
        // Drag-over repeats the drag-enter check so the effect follows changes in CanEditSelection
        // while the pointer stays over the zone.
        DragDrop.AddDragOverHandler(zone, (_, e) =>
            e.DragEffects = DraggedFiles.Offered(e.DataTransfer) &&
                            DataContext is HomePageViewModel vm && vm.CanEditSelection
                ? DragDropEffects.Copy
                : DragDropEffects.None);
        DragDrop.AddDragLeaveHandler(zone, (_, _) => zone.Classes.Remove("over"));
        DragDrop.AddDropHandler(zone, (_, e) =>
        {
            // The highlight is cleared before any early return, so a refused drop still removes
            // the "over" class.
            zone.Classes.Remove("over");
            if (DataContext is not HomePageViewModel vm || !vm.CanEditSelection)
                return;

            // Only files with a local path are taken; an empty result leaves the drop unhandled.
            var files = DraggedFiles.Local(e.DataTransfer);
            if (files.Count == 0)
                return;

            e.DragEffects = DragDropEffects.Copy;
            vm.AddSelectedFiles(files);
            e.Handled = true;
        });
    }

    private async void OnChooseFiles(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not HomePageViewModel vm || !vm.CanEditSelection
            || TopLevel.GetTopLevel(this) is not { } topLevel)
            return;

        vm.PickerBusy = true;
        try
        {
            var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                AllowMultiple = true,
                Title = AppHost.Get<ILocalizer>()["home.composer.choose"]
            });
            // The page may have been given a new view model while the picker was open; results go
            // only to the one that opened it.
            if (ReferenceEquals(DataContext, vm))
            {
                vm.AddSelectedFiles(files
                    .Select(f => f.TryGetLocalPath())
                    .OfType<string>());
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            vm.SelectionNotice = AppHost.Get<ILocalizer>()["home.composer.pick_failed"];
        }
        finally
        {
            vm.PickerBusy = false;
        }
    }

    private async void OnChooseDestination(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not HomePageViewModel vm || !vm.CanEditSelection
            || TopLevel.GetTopLevel(this) is not { } topLevel)
            return;

        vm.PickerBusy = true;
        try
        {
            var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                AllowMultiple = false
            });
            // Busy is cleared before applying the folder, and again in finally for the failure
            // path.
            vm.PickerBusy = false;
            if (ReferenceEquals(DataContext, vm))
            {
                if (folders.FirstOrDefault()?.TryGetLocalPath() is { } folder)
                    vm.SetDestination(folder);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            vm.SelectionNotice = AppHost.Get<ILocalizer>()["home.composer.pick_failed"];
        }
        finally
        {
            vm.PickerBusy = false;
        }
    }

    private async void OnEditRecipe(object? sender, RoutedEventArgs e)
    {
        // The recipe editor needs an owning Window, so a page hosted in a non-window TopLevel does
        // nothing.
        if (DataContext is not HomePageViewModel vm || !vm.CanEditSelection
            || TopLevel.GetTopLevel(this) is not Window owner
            || vm.GetConversionDraft() is not { } draft)
            return;

        vm.PickerBusy = true;
        try
        {
            var saved = await AppHost.Get<WindowService>().EditPresetAsync(draft, owner);
            vm.PickerBusy = false;
            // SetEditedDraft runs only when the editor reports a save and the same view model is
            // still attached.
            if (saved && ReferenceEquals(DataContext, vm))
                vm.SetEditedDraft(draft);
        }
        finally
        {
            vm.PickerBusy = false;
        }
    }

    private void OnOpenQuickMenu(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not HomePageViewModel vm || !vm.CanEditSelection || !vm.HasSelection)
            return;

        // The page centre is converted to screen coordinates because the radial menu is placed on
        // screen.
        var center = this.PointToScreen(new Point(Bounds.Width / 2, Bounds.Height / 2));
        AppHost.Get<RadialController>().ShowForFiles(
            center.X,
            center.Y,
            vm.SelectedFiles.Select(f => f.Path).ToList(),
            false);
    }
}
