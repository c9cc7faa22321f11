/*
 * Drives the shared toolbar page view model from the app host and checks that its changes reach
 * both the saved user data and the radial quick menu built by RadialController. Appearance edits
 * are read back through QuickMenuAppearanceLibrary.Load, and recipe and group edits through a new
 * UserDataStore, so each assertion proves the change was written rather than only held in memory.
 * Because the page and the store are shared between tests, the appearance, theme and recipe tests
 * put defaults and the built-in order back. The theme test points UserDataStore.OverrideDirectory
 * at an empty folder and restores the old value in a finally block.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Pelritor.App.Services;
using Pelritor.App.ViewModels.Pages;
using Pelritor.Core.Localization;
using Pelritor.Core.Settings;

namespace Pelritor.App.Tests;

/// <summary>The toolbar page's view model as the main window makes it, and the quick menu that follows it.</summary>
public class ToolbarPageTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own temporary folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("hexfile-toolbar-").FullName;

    /// <summary>
    /// Picture files are made by TestFiles.Picture inside this test's folder.
    /// </summary>
    private string Picture(string name) => TestFiles.Picture(_folder, name);

    [AvaloniaFact]
    public void AnAppearanceChangeIsSavedAndDrawnAndAnInvalidColourIsReported()
    {
        var page = AppHost.Get<ToolbarPageViewModel>();
        page.CustomPaletteColors[0].Hex = "#112233";
        page.BaseOpacityPercent = 40;
        page.SelectedLayout = page.Layouts.Single(choice => choice.Value == QuickMenuLayout.Grid);
        // Five hex digits match neither accepted form, so only the error is set; slot 1 keeps its
        // earlier value, as the saved palette shows below.
        page.CustomPaletteColors[1].Hex = "#12345";
        try
        {
            Assert.Equal("Write the colour as #RRGGBB or #AARRGGBB.", page.AppearanceError);
            // Load reads the library afresh, so these checks see what was written, not the live
            // instance.
            var saved = QuickMenuAppearanceLibrary.Load().Current;
            Assert.Equal("#112233", saved.Palette[0]);
            Assert.Equal("#DE8B73", saved.Palette[1]);
            // The 40 percent slider becomes an opacity of 0.4, compared to three decimal places.
            Assert.Equal(0.4, saved.BaseOpacity, 3);

            var radial = AppHost.Get<RadialController>();
            // Opening the menu for a file shows it picks up the saved layout and palette.
            radial.ShowForFiles(300, 300, [Picture("shown.png")], expanded: false);
            Assert.Equal(QuickMenuLayout.Grid, radial.Menu!.Layout);
            Assert.Equal("#112233", radial.Menu.Appearance!.Palette[0]);
        }
        finally
        {
            // The page is shared between tests, so its appearance and layout go back to their
            // defaults even when an assertion fails.
            page.RestoreAppearanceDefaultsCommand.Execute(null);
            page.SelectedLayout = page.Layouts[0];
        }
    }

    [AvaloniaFact]
    public async Task ATexturedThemeIsExportedAndImportedIntoAFreshDataFolder()
    {
        var page = AppHost.Get<ToolbarPageViewModel>();
        page.AddTextureLayerCommand.Execute(null);
        page.AddTextureLayerCommand.Execute(null);
        await page.ImportAppearanceTextureAsync(page.TextureLayers[1], Picture("texture.png"));
        // Moving the textured layer up swaps the two layers: index 0 now holds the imported
        // texture and index 1 the default one.
        page.TextureLayers[1].MoveUpCommand.Execute(null);
        var layers = AppHost.Get<QuickMenuAppearanceLibrary>().Current.Layers;
        Assert.Equal(QuickMenuAppearance.DefaultTexture, layers[1].TextureId);
        Assert.True(File.Exists(QuickMenuAppearanceLibrary.TexturePath(layers[0].TextureId)));

        page.AppearanceThemeName = "Crimson";
        page.SaveAppearanceThemeCommand.Execute(null);
        var file = Path.Combine(_folder, "crimson.hexfile-theme");
        await page.ExportAppearanceThemeAsync(file);
        // Once the saved theme is deleted and the defaults are restored, the exported file is the
        // only copy of the theme left.
        await page.DeleteAppearanceThemeCommand.ExecuteAsync(null);
        page.RestoreAppearanceDefaultsCommand.Execute(null);
        Assert.Single(page.AppearanceThemes);

        var data = UserDataStore.OverrideDirectory;
        // The current data folder is kept in data and restored in finally, so later tests go back
        // to the shared store.
        UserDataStore.OverrideDirectory = Directory.CreateTempSubdirectory("hexfile-fresh-").FullName;
        try
        {
            // The view model is built by hand rather than taken from the host, so it reads the
            // redirected, empty data folder.
            var fresh = new ToolbarPageViewModel(new UserDataStore(), AppHost.Get<ILocalizer>(), AppHost.Get<SettingsExperienceService>(),
                QuickMenuAppearanceLibrary.Load(), AppHost.Get<DropDockService>(), new AppearanceCapabilities(true, true));
            await fresh.ImportAppearanceThemeAsync(file);

            Assert.Equal("Crimson", fresh.SelectedAppearanceTheme!.Name);
            var imported = QuickMenuAppearanceLibrary.Load();
            Assert.Equal("Crimson", imported.Themes.Single().Name);
            // The import brings back both layers, and the texture file is copied into the fresh
            // folder.
            Assert.Equal(2, imported.Current.Layers.Count);
            Assert.True(File.Exists(QuickMenuAppearanceLibrary.TexturePath(imported.Current.Layers[0].TextureId)));
        }
        finally
        {
            UserDataStore.OverrideDirectory = data;
        }
    }

    [AvaloniaFact]
    public void TheQuickMenuOffersTheActiveProfilesRecipesAndGroups()
    {
        var page = AppHost.Get<ToolbarPageViewModel>();
        var store = AppHost.Get<UserDataStore>();
        var radial = AppHost.Get<RadialController>();
        var picture = Picture("offered.png");
        // Taking to-jpg out of the active profile removes it from the items the radial menu offers
        // for a picture.
        page.RemoveRecipeCommand.Execute(page.ProfileRecipes.Single(chip => chip.PresetId == "to-jpg"));
        Assert.DoesNotContain(radial.ItemsFor([picture]), item => item.Id == "to-jpg");
        page.RecipeToAdd = page.AvailableRecipes.Single(chip => chip.PresetId == "to-jpg");
        page.AddRecipeCommand.Execute(null);
        // A recipe added back goes to the end of the profile, so it is the last menu item.
        Assert.Equal("to-jpg", radial.ItemsFor([picture])[^1].Id);

        // EditGroup with null starts a new group; Apply reports whether the editor's state was
        // accepted, and KeepGroup commits it to the page and store.
        var (group, editor) = page.EditGroup(null);
        editor.Name = "PNG then TIFF";
        foreach (var id in new[] { "to-png", "to-tiff" })
        {
            editor.ToAdd = editor.Available.Single(choice => choice.Value == id);
            editor.AddCommand.Execute(null);
        }
        Assert.True(editor.Apply());
        page.KeepGroup(group, editor);
        // The group's children follow the order the members were added in.
        Assert.Equal(["to-png", "to-tiff"], radial.ItemsFor([picture]).Single(item => item.Id == group.Id).Children!.Select(item => item.Id));

        var (same, reorder) = page.EditGroup(page.Groups.Single(chip => chip.PresetId == group.Id));
        // Moving the second member up swaps the pair; a new store shows the swapped order was
        // saved.
        reorder.MoveUpCommand.Execute(reorder.Members[1]);
        Assert.True(reorder.Apply());
        page.KeepGroup(same, reorder);
        Assert.Equal(["to-tiff", "to-png"], new UserDataStore().FindPreset(group.Id)!.SubPresetIds);

        var (_, delete) = page.EditGroup(page.Groups.Single(chip => chip.PresetId == group.Id));
        // After Delete and KeepGroup, the preset is gone from the store and from every profile's
        // list, and the menu no longer shows it.
        delete.Delete();
        page.KeepGroup(group, delete);
        var saved = new UserDataStore();
        Assert.Null(saved.FindPreset(group.Id));
        Assert.DoesNotContain(group.Id, saved.Profiles.SelectMany(profile => profile.PresetIds));
        Assert.DoesNotContain(radial.ItemsFor([picture]), item => item.Id == group.Id);

        // The recipe taken out and put back now comes last; the built-in order is restored.
        store.Profiles.Single(profile => profile.IsFallback).PresetIds.Remove("to-jpg");
        store.Profiles.Single(profile => profile.IsFallback).PresetIds.Insert(0, "to-jpg");
        // Saving writes the restored built-in order, so later tests start from it.
        store.SaveProfiles();
    }

    [AvaloniaFact]
    public void HidingTheDockFromItsMenuTurnsThePagesSwitchOff()
    {
        var page = AppHost.Get<ToolbarPageViewModel>();
        var dock = AppHost.Get<DropDockService>();
        page.DropDockEnabled = true;

        // The last item of the dock button's context menu is the one that hides the dock.
        var hide = dock.Window!.DockButton.ContextMenu!.Items.OfType<MenuItem>().Last();
        // Raising ClickEvent directly runs the item's handler without any pointer input.
        hide.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

        Assert.False(dock.Window.IsVisible);
        // The page's switch follows the dock, so turning it off from the dock updates the settings
        // page too.
        Assert.False(page.DropDockEnabled);
    }
}
