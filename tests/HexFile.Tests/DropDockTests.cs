/*
 * Tests the radial quick menu in RadialController and the DropDockService that hands it dropped
 * files. The menu tests show files, choose an item and check that outputs appear beside the
 * sources. The group test adds a group preset to the shared store and the fallback profile, and
 * removes both in finally. The dock test builds its own store, callback and window so it can watch
 * what is passed on while it is enabled and disabled. The placement test checks
 * DropDockPlacement's arithmetic for clamping and restoring on screens.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Pelritor.App.Services;
using Pelritor.App.Views;
using Pelritor.Core.Conversion;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;

namespace Pelritor.App.Tests;

/// <summary>The quick menu converting what it is given, and the drop dock that hands it files.</summary>
public class DropDockTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory("hexfile-quickmenu-").FullName;

    private string Picture(string name) => TestFiles.Picture(_folder, name);

    [AvaloniaFact]
    public async Task AChosenRecipeConvertsEveryFileAndTheRingShowsTheOutcome()
    {
        var radial = AppHost.Get<RadialController>();
        var files = new[] { Picture("one.png"), Picture("two.png") };

        // Opens the menu at pixel 400,300 for both files, not expanded.
        radial.ShowForFiles(400, 300, files, expanded: false);
        var menu = radial.Menu!;
        // The centre shows the shared format and the file count.
        Assert.Equal("PNG × 2", menu.CenterTitle);
        // Audio and Word recipes are not offered for pictures.
        Assert.DoesNotContain(menu.Items!, item => item.Id is "to-mp3" or "to-docx");
        await radial.Choose(menu.Items!.Single(item => item.Id == "to-jpg"));

        Assert.True(File.Exists(Path.Combine(_folder, "one.jpg")));
        Assert.True(File.Exists(Path.Combine(_folder, "two.jpg")));
        // The same menu object stays open after the choice, so the ring can show the outcome.
        Assert.Same(menu, radial.Menu);
    }

    [AvaloniaFact]
    public async Task AGroupRunsItsRecipesInOrder()
    {
        var store = AppHost.Get<UserDataStore>();
        var group = new Preset { Name = "Both", Kind = PresetKind.Group, TargetFormat = "group", SubPresetIds = ["to-png", "to-tiff"] };
        store.Presets.Add(group);
        // Adding the group to the fallback profile is what makes the menu list it later.
        store.Profiles.Single(profile => profile.IsFallback).PresetIds.Add(group.Id);
        var source = Picture("photo.jpg");
        try
        {
            // StartAll returns one job per member preset, in the order of SubPresetIds.
            var jobs = AppHost.Get<ConversionService>().StartAll([source], group);
            await Task.WhenAll(jobs.Select(job => job.Job.Completion));

            Assert.Equal(["png", "tiff"], jobs.Select(job => job.Job.Preset.TargetFormat));
            Assert.All(jobs, job => Assert.Equal(JobState.Completed, job.Job.State));
            // The timestamps show that the PNG was written no later than the TIFF.
            Assert.True(File.GetLastWriteTimeUtc(Path.Combine(_folder, "photo.png")) <= File.GetLastWriteTimeUtc(Path.Combine(_folder, "photo.tiff")));
            var item = AppHost.Get<RadialController>().ItemsFor([source]).Single(entry => entry.Id == group.Id);
            Assert.Equal(["to-png", "to-tiff"], item.Children!.Select(member => member.Id));
        }
        finally
        {
            store.Presets.Remove(group);
            store.Profiles.Single(profile => profile.IsFallback).PresetIds.Remove(group.Id);
        }
    }

    [AvaloniaFact]
    public void TheDockHandsOnOnlyExistingDistinctFilesWhileEnabled()
    {
        var store = new UserDataStore();
        IReadOnlyList<string>? opened = null;
        // The open callback records the list it receives; the other two callbacks do nothing, and
        // the factory supplies the window.
        using var dock = new DropDockService(store, (_, files) => opened = files, () => { }, () => new DropDockWindow());
        var file = Picture("dropped.png");

        dock.Start();
        // Before SetEnabled(true) the dock refuses every drop.
        Assert.False(dock.AcceptFiles(default, [file]));
        dock.SetEnabled(true);
        Assert.True(dock.Window!.IsVisible);
        // The duplicate and the missing path are dropped, leaving the one existing file.
        Assert.True(dock.AcceptFiles(default, [file, file, Path.Combine(_folder, "gone.png")]));
        Assert.Equal([file], opened);
        // When no existing file remains, nothing is handed on and the call returns false.
        Assert.False(dock.AcceptFiles(default, [Path.Combine(_folder, "gone.png")]));
        dock.SetEnabled(false);
        Assert.False(dock.Window.IsVisible);
    }

    [Fact]
    public void TheDockIsPlacedOnAScreenThatIsThere()
    {
        // A primary screen of 1920 × 1040 at the origin with scale 1, and a second screen to its
        // right with scale 2.
        var primary = new DropDockScreen(new PixelRect(0, 0, 1920, 1040), 1, true);
        var second = new DropDockScreen(new PixelRect(1920, 0, 2560, 1400), 2, false);

        // 5000 is clamped to 1856 = 1920 − 64, and −40 to 0, which keeps the dock on the screen.
        Assert.Equal(new PixelPoint(1856, 0), DropDockPlacement.Clamp(new PixelPoint(5000, -40), primary));
        // With no saved position, the dock goes 88 pixels in from the primary screen's right and
        // bottom edges: 1920 − 88 and 1040 − 88.
        Assert.Equal(new PixelPoint(1832, 952), DropDockPlacement.Restore(new DropDockSettings(), [primary, second]));
        var saved = new DropDockSettings { X = 2020, Y = 100, SavedScale = 1, ScreenX = 1920, ScreenY = 0 };
        // The saved offset on its screen is 100,100 at scale 1. The second screen's scale of 2
        // doubles it to 200, giving 1920 + 200 and 0 + 200.
        Assert.Equal(new PixelPoint(2120, 200), DropDockPlacement.Restore(saved, [primary, second]));
        // When the saved screen is gone, the offset 100,100 is applied on the primary screen.
        Assert.Equal(new PixelPoint(100, 100), DropDockPlacement.Restore(saved, [primary]));
    }
}
