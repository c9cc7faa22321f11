using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Pelritor.App.ViewModels;
using System;

namespace Pelritor.App.Views;

public partial class WatermarkStudioWindow : Window
{
    private bool _initializing = true;

    private static readonly ITemplate<Panel?> PositionGridPanel =
        new FuncTemplate<Panel?>(() => new UniformGrid { Rows = 3, Columns = 3 });

    private static readonly IDataTemplate PositionLabelTemplate =
        new FuncDataTemplate<object>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Label"),
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            FontSize = 12
        });

    private async void ConfigureWindowSizeAsync()
    {
        var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
        if (screen is not null)
        {
            // WorkingArea is in physical pixels, so dividing by Scaling gives layout units, e.g.
            // 1920 at 1.5 scaling becomes 1280 - 32 = 1248.
            var width = screen.WorkingArea.Width / screen.Scaling - 32;
            var height = screen.WorkingArea.Height / screen.Scaling - 48;
            // The minimums are only ever lowered, and never below 320 by 240, so they cannot
            // exceed the space the screen offers.
            MinWidth = Math.Min(MinWidth, Math.Max(320, width));
            MinHeight = Math.Min(MinHeight, Math.Max(240, height));
            Width = Math.Min(Width, width);
            Height = Math.Min(Height, height);
        }

        ArrangeWorkspace();
        if (DataContext is WatermarkStudioViewModel viewModel)
            await viewModel.StartAsync();

        // The window may have closed while StartAsync was awaited.
        if (!IsVisible)
            return;

        StudioEnabledToggle.Focus();
        // Background priority runs this after pending layout, so the scroll applies to the
        // arranged pane.
        Dispatcher.UIThread.Post(() =>
        {
            if (IsVisible)
                ControlsPane.ScrollToHome();
            _initializing = false;
        }, DispatcherPriority.Background);
    }
}
