/*
 * A help window that fits its starting size to the screen, switches between a two-column and a
 * stacked layout as it resizes, and passes tour or page requests to subscribers of its two events
 * before closing. The view model attached as DataContext is disposed when the window closes.
 * Selecting a new topic scrolls the article back to the top.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Pelritor.App.Services;
using Pelritor.App.ViewModels;

namespace Pelritor.App.Views;

public partial class HelpCenterWindow : Window
{
    public event EventHandler? TourRequested;
    public event Action<string>? PageRequested;

    public HelpCenterWindow()
    {
        InitializeComponent();
        Motion.Track(this);
        Opened += (_, _) =>
        {
            var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;

            if (screen is not null)
            {
                // WorkingArea is in device pixels, so dividing by Scaling gives layout units; a
                // 1920-pixel area at 1.5 scaling yields 1280 - 32 = 1248, never below 320.
                var availableWidth = Math.Max(320, screen.WorkingArea.Width / screen.Scaling - 32);
                var availableHeight = Math.Max(280, screen.WorkingArea.Height / screen.Scaling - 48);
                // Minimums are lowered first so that the clamped Width and Height below are not
                // pushed back up by a larger MinWidth or MinHeight.
                MinWidth = Math.Min(MinWidth, availableWidth);
                MinHeight = Math.Min(MinHeight, availableHeight);
                Width = Math.Min(Width, availableWidth);
                Height = Math.Min(Height, availableHeight);
            }

            ArrangeHelp();
            // Posting defers the focus call until the current Opened handling has finished.
            Dispatcher.UIThread.Post(() => HelpSearchBox.Focus());
        };
        SizeChanged += (_, _) => ArrangeHelp();
        DataContextChanged += (_, _) =>
        {
            if (DataContext is HelpCenterViewModel viewModel)
            {
                viewModel.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(HelpCenterViewModel.SelectedTopic))
                    {
                        HelpArticleScroller.ScrollToHome();
                    }
                };
            }
        };
        Closed += (_, _) => (DataContext as HelpCenterViewModel)?.Dispose();
    }

    private void ArrangeHelp()
    {
        // SizeChanged can fire before the named controls are set, so layout is skipped until
        // HelpWorkspace exists.
        if (HelpWorkspace is null)
        {
            return;
        }

        // A 700x650 client is narrow but not compact: there is one column, the compact topic
        // picker replaces the list, and the article moves to row 2.
        var narrow = ClientSize.Width < 740;
        var compactHeight = ClientSize.Height < 600;
        HelpHeader.Padding = compactHeight ? new Avalonia.Thickness(14, 8) : new Avalonia.Thickness(22, 16);
        HelpTitle.FontSize = compactHeight ? 20 : 24;
        HelpSearchBox.Margin = new Avalonia.Thickness(0, compactHeight ? 6 : 12, 0, 0);
        // The wide layout has a 250-unit topic column, an 18-unit gap and an article column that
        // takes the rest.
        HelpWorkspace.ColumnDefinitions = Avalonia.Controls.ColumnDefinitions.Parse(narrow ? "*" : "250,18,*");
        HelpWorkspace.RowDefinitions = Avalonia.Controls.RowDefinitions.Parse(narrow ? "Auto,12,*" : "*");
        HelpTopicsPane.RowDefinitions = Avalonia.Controls.RowDefinitions.Parse(narrow ? "Auto,Auto,Auto" : "Auto,Auto,*");
        HelpTopicsList.IsVisible = !narrow;
        HelpCompactTopicPicker.IsVisible = narrow;
        HelpCategoryLabel.IsVisible = !narrow;
        HelpCategoryPicker.Margin = new Avalonia.Thickness(0, 0, 0, narrow ? 6 : 12);
        Grid.SetColumn(HelpArticleScroller, narrow ? 0 : 2);
        Grid.SetRow(HelpArticleScroller, narrow ? 2 : 0);
        HelpWorkspace.Margin = new Avalonia.Thickness(narrow ? 12 : 20, compactHeight ? 8 : 16);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Escape)
        {
            Close();
            e.Handled = true;
            return;
        }

        if (e.Key == Key.F1 || (e.Key == Key.F && e.KeyModifiers.HasFlag(KeyModifiers.Control)))
        {
            HelpSearchBox.Focus();
            e.Handled = true;
        }
    }

    private void OnStartTour(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The event is raised before Close, so handlers run while this window is still open.
        TourRequested?.Invoke(this, EventArgs.Empty);
        Close();
    }

    private void OnOpenPage(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The window stays open unless the selected topic defines a page id and the view model
        // allows opening it.
        if (DataContext is HelpCenterViewModel viewModel &&
            viewModel.CanOpenPage &&
            viewModel.SelectedTopic?.Definition?.PageId is { } pageId)
        {
            PageRequested?.Invoke(pageId);
            Close();
        }
    }

    private void OnClose(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();
}
