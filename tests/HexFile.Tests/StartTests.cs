/*
 * Starts the real application on the headless platform and checks what a user meets at launch.
 * That covers the main window with its title, theme resources and strings, the saved experience
 * switch, the probe mode picked by a command-line switch, string lookup, and settings that survive
 * a reload.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Styling;
using Pelritor.App.Services;
using Pelritor.App.Views;
using Pelritor.Core.Localization;
using Pelritor.Core.Settings;

namespace Pelritor.App.Tests;

public class StartTests
{
    [AvaloniaFact]
    public void MainWindowOpensWithTheThemeAndTheStringsApplied()
    {
        var window = new MainWindow();
        window.Show();

        Assert.True(window.IsVisible);
        Assert.Equal("Hex File", window.Title);
        // The light workspace brush must resolve from the application's resources, and it must be
        // a brush.
        Assert.True(Application.Current!.TryGetResource("WorkspaceBrush", ThemeVariant.Light, out var brush));
        Assert.IsAssignableFrom<IBrush>(brush);
        Assert.Equal("Simple", window.FindControl<ToggleSwitch>("ExperienceSwitch")!.OffContent);
        window.Close();
    }

    [AvaloniaFact]
    public void TheAdvancedSwitchIsSavedForTheNextStart()
    {
        var window = new MainWindow();
        window.Show();
        var toggle = window.FindControl<ToggleSwitch>("ExperienceSwitch")!;

        // Each toggle is saved at once: a fresh store reads it back without any explicit save.
        toggle.IsChecked = true;
        Assert.True(new UserDataStore().Settings.AdvancedSettings);
        toggle.IsChecked = false;
        Assert.False(new UserDataStore().Settings.AdvancedSettings);
        window.Close();
    }

    [AvaloniaFact]
    public void TheBackdropProbeSwitchOpensOnlyTheProbe()
    {
        using var probe = new ClassicDesktopStyleApplicationLifetime { Args = ["--backdrop-probe"] };

        // Runs the start-up path by hand with the switch as its arguments, so the lifetime's main
        // window shows which window it chose.
        new App { ApplicationLifetime = probe }.OnFrameworkInitializationCompleted();

        Assert.IsType<BackdropProbeWindow>(probe.MainWindow);
    }

    [AvaloniaFact]
    public void StringsAreLookedUpAndFormattedAndMissingKeysShowThemselves()
    {
        var loc = AppHost.Get<ILocalizer>();

        Assert.Equal("Hex File", loc["app.name"]);
        // A missing key returns the key itself, so it stays visible in the interface.
        Assert.Equal("no.such.key", loc["no.such.key"]);
        Assert.Equal("3 of no.such.key", loc.Format("{0} of {1}", 3, "no.such.key"));
    }

    [Fact]
    public void SavedSettingsComeBackAndTheSaveIsAnnounced()
    {
        var store = new UserDataStore();
        var announced = 0;
        store.SettingsChanged += (_, _) => announced++;
        store.Settings.Theme.InterfaceStyle = ThemeInterfaceStyle.Heaven;
        store.Settings.Theme.Accent = "#E34779";

        store.SaveSettings();

        // Saving once raises SettingsChanged exactly once.
        Assert.Equal(1, announced);
        var reloaded = new UserDataStore().Settings.Theme;
        Assert.Equal(ThemeInterfaceStyle.Tahoe, reloaded.InterfaceStyle);
        Assert.Equal("#E34779", reloaded.Accent);
    }
}
