using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Pelritor.App.Services;
using Pelritor.App.ViewModels;
using Pelritor.App.ViewModels.Pages;
using Pelritor.App.Views.Pages;
using Pelritor.Core.Localization;

namespace Pelritor.App.Views;

/// <summary>One entry of the navigation: the page key, its name and its icon at this window's scaling.</summary>
public sealed record NavigationItem(string Key, string Title, IImage? Icon);

public partial class MainWindow : Window
{
    /// <summary>The pages in navigation order, each made the first time it is shown.</summary>
    private static readonly (string Key, Func<Control> Create)[] Pages =
    [
        ("home", () => new HomePage { DataContext = AppHost.Get<HomePageViewModel>() }),
        ("jobs", () => new JobsPage()),
        ("toolbar", () => new ToolbarPage { DataContext = AppHost.Get<ToolbarPageViewModel>() }),
        ("engines", () => new EnginesPage { DataContext = AppHost.Get<EnginesPageViewModel>() }),
        ("theme", () => new ThemePage { DataContext = AppHost.Get<ThemePageViewModel>() }),
        ("about", () => new AboutPage { DataContext = AppHost.Get<AboutPageViewModel>() })
    ];

    private readonly Dictionary<string, Control> _pages = [];
    private readonly Size _minimum;
    private readonly HelpTourViewModel _tour;

    public MainWindow()
    {
        InitializeComponent();
        _minimum = new Size(MinWidth, MinHeight);
        DataContext = AppHost.Get<SettingsExperienceService>();
        Motion.Track(this);
        _tour = new HelpTourViewModel(AppHost.Get<HelpContentService>(), key => Navigate(key!));
        TourPanel.DataContext = _tour;
        Closed += (_, _) => _tour.Dispose();
        ShowNavigation();
        Navigation.SelectionChanged += (_, _) =>
        {
            if (Navigation.SelectedItem is NavigationItem item)
                Navigate(item.Key);
        };
        if (Pages.Length > 0)
            Navigate(Pages[0].Key);

        Opened += (_, _) => FitToScreen();
        Screens.Changed += (_, _) => FitToScreen();
        ScalingChanged += (_, _) =>
        {
            FitToScreen();
            ShowNavigation();
        };
    }

    /// <summary>Shows the page with this key and selects it in the navigation; unknown keys are ignored.</summary>
    public void Navigate(string key)
    {
        var page = Array.Find(Pages, entry => entry.Key == key);
        if (page.Create is null) return;
        if (!_pages.TryGetValue(key, out var content))
        {
            content = page.Create();
            // A page that does not fit itself to the window's height scrolls as a whole.
            _pages[key] = content = content.DataContext is IFitsWindowHeight ? content : new ScrollViewer { Content = content };
        }
        PageHost.Content = content;
        Navigation.SelectedItem = Navigation.Items.OfType<NavigationItem>().FirstOrDefault(item => item.Key == key);
    }

    /// <summary>Opens the help center on the topic of the page shown.</summary>
    private void OnHelp(object? sender, RoutedEventArgs e)
    {
        var help = new HelpCenterWindow { DataContext = new HelpCenterViewModel(AppHost.Get<HelpContentService>(), CurrentPage) };
        help.TourRequested += (_, _) => _tour.Start(CurrentPage);
        help.PageRequested += AppHost.Get<WindowService>().ShowMain;
        help.Show(this);
    }

    private string? CurrentPage => (Navigation.SelectedItem as NavigationItem)?.Key;

    private void ShowNavigation()
    {
        var selected = (Navigation.SelectedItem as NavigationItem)?.Key;
        var loc = AppHost.Get<ILocalizer>();
        Navigation.ItemsSource = Pages
            .Select(page => new NavigationItem(page.Key, loc["nav." + page.Key], NativeUiIconCatalog.Get(page.Key, RenderScaling)))
            .ToList();
        if (selected is not null)
            Navigation.SelectedItem = Navigation.Items.OfType<NavigationItem>().FirstOrDefault(item => item.Key == selected);
    }

    /// <summary>Sizes and places the window inside the work area of the screen it is on.</summary>
    private void FitToScreen()
    {
        if ((Screens.ScreenFromWindow(this) ?? Screens.Primary) is not { } screen) return;
        var frame = FrameSize is { } outer
            ? new Size(Math.Max(0, outer.Width - ClientSize.Width), Math.Max(0, outer.Height - ClientSize.Height))
            : default;
        var fit = MainWindowWorkArea.Fit(screen.WorkingArea, screen.Scaling, ClientSize, _minimum, frame, Position);
        MinWidth = fit.MinimumSize.Width;
        MinHeight = fit.MinimumSize.Height;
        Width = fit.ClientSize.Width;
        Height = fit.ClientSize.Height;
        Position = fit.Position;
    }
}
