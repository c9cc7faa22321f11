/*
 * Drives the theme page's view model and checks three things: its choices reach the application at
 * once and are saved, an invalid hex is refused, and reduced motion reaches Motion and open
 * windows. The tests change the shared settings. Each one copies the theme first and puts it back
 * in a finally block through the page, so later tests start from the same look.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using Pelritor.App.Controls;
using Pelritor.App.Services;
using Pelritor.App.ViewModels.Pages;
using Pelritor.App.Views;
using Pelritor.Core.Settings;

namespace Pelritor.App.Tests;

/// <summary>The theme page: its choices restyle the program at once and are saved; a wrong hex and reduced motion.</summary>
public class ThemeTests
{
    /// <summary>
    /// The live theme settings of the store AppHost provides, read afresh on each access.
    /// </summary>
    private static ThemeSettings Theme => AppHost.Get<UserDataStore>().Settings.Theme;

    /// <summary>
    /// A snapshot of the four values the tests change, taken before they change.
    /// </summary>
    private static ThemeSettings Copy(ThemeSettings theme) =>
        new() { InterfaceStyle = theme.InterfaceStyle, Mode = theme.Mode, Accent = theme.Accent, ReduceMotion = theme.ReduceMotion };

    /// <summary>Puts the theme back through the page; an accent never chosen is not one the page can type.</summary>
    private static void Restore(ThemePageViewModel page, ThemeSettings before)
    {
        page.SelectedInterfaceStyle = page.InterfaceStyles.First(choice => choice.Value == before.InterfaceStyle);
        page.SelectedThemeMode = page.ThemeModes.First(choice => choice.Value == before.Mode);
        page.AccentHex = before.Accent ?? "";
        page.ReduceMotion = before.ReduceMotion;
        Theme.Accent = before.Accent;
        AppHost.Get<UserDataStore>().SaveSettings();
    }

    [AvaloniaFact]
    public void AStyleTheDarkModeAndAnAccentRestyleTheWindowAtOnceAndAreSaved()
    {
        var window = new MainWindow();
        window.Show();
        window.Navigate("theme");
        // The theme page sits in a ScrollViewer inside the PageHost content control, and its
        // DataContext is the view model the window built.
        var page = (Control)((ScrollViewer)window.FindControl<ContentControl>("PageHost")!.Content!).Content!;
        var model = (ThemePageViewModel)page.DataContext!;
        var before = Copy(Theme);
        try
        {
            model.SelectedInterfaceStyle = model.InterfaceStyles.Single(choice => choice.Value == ThemeInterfaceStyle.Tahoe);
            model.SelectedThemeMode = model.ThemeModes.Single(choice => choice.Value == ThemeMode.Dark);
            // The accent goes through the command as a parsed Color.
            model.SelectAccentCommand.Execute(Color("#E34779"));

            var app = Application.Current!;
            Assert.Equal(ThemeVariant.Dark, app.ActualThemeVariant);
            Assert.True(app.TryGetResource("ShellBrush", ThemeVariant.Dark, out var shell));
            // The window uses the same brush instance as the dark shell resource, so it follows
            // the resource itself.
            Assert.Same(shell, window.Background);
            // Tahoe is the style with line icons in the navigation.
            Assert.Equal(true, app.Resources["HeavenNavigationVisible"]);
            Assert.Equal(Color("#E34779"), app.Resources["AccentColor"]);
            // The preview menu on the page takes the new accent as well.
            Assert.Equal(Color("#E34779"), page.FindControl<DonutMenu>("PreviewDonut")!.ButtonColor);
            // A new store reads the saved theme back.
            var saved = new UserDataStore().Settings.Theme;
            Assert.Equal((ThemeInterfaceStyle.Tahoe, ThemeMode.Dark, "#E34779"), (saved.InterfaceStyle, saved.Mode, saved.Accent));
        }
        finally
        {
            Restore(model, before);
            window.Close();
        }
    }

    [AvaloniaFact]
    public void AHexThatIsNoRrggbbColourLeavesTheAccentAndSaysSo()
    {
        var model = AppHost.Get<ThemePageViewModel>();
        var before = Copy(Theme);
        var accent = Application.Current!.Resources["AccentColor"];
        try
        {
            // Typed key by key: the short and the ARGB hex on the way are not taken either.
            foreach (var typed in new[] { "#123", "#1234", "#12345G" })
                model.AccentHex = typed;

            Assert.Equal(before.Accent, Theme.Accent);
            Assert.Equal(before.Accent, new UserDataStore().Settings.Theme.Accent);
            Assert.Equal(accent, Application.Current.Resources["AccentColor"]);
            // The accent stays unchanged in the settings, the saved file and the app resources,
            // and the page shows an error.
            Assert.NotNull(model.AccentHexError);
        }
        finally
        {
            Restore(model, before);
        }
    }

    [AvaloniaFact]
    public void ReduceMotionReachesMotionAndItsWindows()
    {
        var model = AppHost.Get<ThemePageViewModel>();
        var before = Copy(Theme);
        var window = new MainWindow();
        window.Show();
        try
        {
            model.ReduceMotion = true;

            Assert.True(Motion.IsReduced);
            // Turning reduced motion on sets the static Motion flag and adds the class to the open
            // main window.
            Assert.Contains("reduced-motion", window.Classes);
        }
        finally
        {
            Restore(model, before);
            window.Close();
        }
    }

    private static Avalonia.Media.Color Color(string hex) => Avalonia.Media.Color.Parse(hex);
}
