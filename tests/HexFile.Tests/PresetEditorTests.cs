/*
 * Opens the recipe editor through WindowService as the home page does, drives it through its view
 * model and its own buttons, and checks where an edit ends up. A second test checks the watermark
 * studio's validation on its own. EditPresetAsync returns a task that completes with true on save
 * and false on cancel. The editor it shows is the owner window's only owned window.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Pelritor.App.Services;
using Pelritor.App.ViewModels;
using Pelritor.App.Views;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;

namespace Pelritor.App.Tests;

/// <summary>The recipe editor as the home page opens it, and the watermark studio's checks.</summary>
public class PresetEditorTests
{
    private static (Task<bool> Editing, PresetEditorWindow Editor, PresetEditorViewModel ViewModel) Open(Preset draft)
    {
        var owner = new Window();
        owner.Show();
        var editing = AppHost.Get<WindowService>().EditPresetAsync(draft, owner);
        var editor = (PresetEditorWindow)owner.OwnedWindows.Single();
        return (editing, editor, (PresetEditorViewModel)editor.DataContext!);
    }

    /// <summary>
    /// Save is the button marked default and not cancel, and Cancel is the reverse. The click is
    /// raised as a routed event rather than through input.
    /// </summary>
    private static void Click(Window window, bool isDefault) =>
        window.GetVisualDescendants().OfType<Button>().Single(button => button.IsDefault == isDefault && button.IsCancel != isDefault)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public async Task ASavedEditLandsInTheDraftAndTheStoreAndACancelledOneNowhere()
    {
        var draft = AppHost.Get<UserDataStore>().FindPreset("to-webp")!.Clone();
        var (editing, editor, vm) = Open(draft);
        vm.Quality = 40;
        vm.UseCustomFolder = true;
        // Turning on a custom folder without naming one blocks saving until a folder is set.
        Assert.False(vm.CanSave);
        var folder = Path.Combine(Path.GetTempPath(), "hexfile-recipe-out");
        vm.CustomFolder = folder;
        vm.WatermarkEnabled = true;
        vm.WatermarkTemplate = vm.WatermarkTemplates[1];
        Click(editor, isDefault: true);

        Assert.True(await editing);
        Assert.Equal(40, draft.Quality);
        Assert.Equal(folder, draft.Output.Folder);
        Assert.Equal(("DRAFT", true), (draft.Watermark.Text, draft.Watermark.Enabled));
        Assert.Equal("", draft.Name);
        // A new store reads the recipe back, so the edit was saved and not only written into the
        // draft.
        var stored = new UserDataStore().FindPreset("to-webp")!;
        Assert.Equal((40, "DRAFT"), (stored.Quality, stored.Watermark.Text));

        (editing, editor, vm) = Open(draft);
        vm.Name = "Renamed";
        vm.WatermarkText = "other";
        Click(editor, isDefault: false);
        // Cancel leaves the draft's name and watermark text as the first save left them.
        Assert.False(await editing);
        Assert.Equal(("", "DRAFT"), (draft.Name, draft.Watermark.Text));
    }

    [AvaloniaFact]
    public void AnInvalidColourOrAMissingTextIsReportedAndCannotBeApplied()
    {
        using var studio = new WatermarkStudioViewModel(new WatermarkOptions { Enabled = true, Text = "x" }, AppHost.Get<ILocalizer>());
        Assert.True(studio.CanApply);

        studio.Editor.WatermarkColor = "#12345";
        Assert.Equal("The colour must be written as #RRGGBB.", studio.Editor.WatermarkError);
        Assert.False(studio.CanApply);
        // ApplyDraft gives null while the colour is invalid.
        Assert.Null(studio.ApplyDraft());

        studio.Editor.WatermarkColor = "#123456";
        studio.Editor.WatermarkText = " ";
        Assert.Equal("The watermark needs a text or a logo.", studio.Editor.WatermarkError);
        Assert.False(studio.Editor.CanSave);
    }
}
