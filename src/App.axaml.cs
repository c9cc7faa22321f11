using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Microsoft.Extensions.Logging;
using Pelritor.App.Services;
using Pelritor.App.Views;
using Pelritor.Core.Localization;
using Pelritor.Core.Settings;

namespace Pelritor.App;

public partial class App : Application
{
    private UiWatchdog? _watchdog;

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { Args: { } arguments } probe
            && arguments.Contains(Program.BackdropProbeSwitch))
        {
            // The probe stands alone: no services, no main window, no drop dock.
            probe.MainWindow = new BackdropProbeWindow();
            base.OnFrameworkInitializationCompleted();
            return;
        }

        AppHost.Start();
        var store = AppHost.Get<UserDataStore>();
        var localizer = AppHost.Get<ILocalizer>();
        // Applied before any window shows, and again whenever the settings are saved.
        ApplyTheme();
        store.SettingsChanged += (_, _) => ApplyTheme();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow();
            desktop.MainWindow.Opened += (_, _) => OpenFiles(desktop.Args ?? []);
            desktop.MainWindow.Opened += async (_, _) => await OfferEngineSetupAsync(store);
            AppHost.Get<DropDockService>().Start();
            _watchdog = new UiWatchdog(ping => Dispatcher.UIThread.Post(ping), AppHost.Get<ILogger<UiWatchdog>>());
            _watchdog.Start();
            desktop.Exit += (_, _) =>
            {
                _watchdog.Dispose();
                AppHost.Get<DropDockService>().Dispose();
                AppHost.Stop();
            };
        }

        base.OnFrameworkInitializationCompleted();

        void ApplyTheme()
        {
            var theme = store.Settings.Theme;
            AppHost.Get<ThemeService>().Apply(theme, localizer.Language, theme.Custom);
        }
    }

    /// <summary>
    /// Opens the engine setup window once the package server has answered, while recommended tools
    /// are pending and until the window was closed once.
    /// </summary>
    private static async Task OfferEngineSetupAsync(UserDataStore store)
    {
        var downloads = AppHost.Get<EngineDownloadService>();
        await downloads.IndexLoaded;
        if (!store.Settings.EngineSetupClosed && EngineRecommendationPolicy.Pending(downloads.Packages).Count > 0)
            AppHost.Get<WindowService>().ShowEngineSetup();
    }

    /// <summary>Brings the main window to the front, as when a second start hands over to this one.</summary>
    public static void ShowMainWindow()
    {
        if (Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: { } window })
        {
            if (window.WindowState == Avalonia.Controls.WindowState.Minimized)
                window.WindowState = Avalonia.Controls.WindowState.Normal;
            window.Show();
            window.Activate();
        }
    }

    /// <summary>Ends the program as closing its main window does.</summary>
    public static void Quit()
    {
        if (Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.Shutdown();
    }

    /// <summary>Opens the quick menu at the centre of the main window's screen for the files among the arguments.</summary>
    public static void OpenFiles(IReadOnlyList<string> arguments)
    {
        var files = arguments.Where(ConversionService.Exists).Select(Path.GetFullPath).ToList();
        if (files.Count == 0 || Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } window })
            return;
        var centre = (window.Screens.ScreenFromWindow(window) ?? window.Screens.Primary)?.WorkingArea.Center ?? window.Position;
        AppHost.Get<RadialController>().ShowForFiles(centre.X, centre.Y, files, expanded: false);
    }
}
