/*
 * Builds a watermark editing dialog entirely in code and wires it to a WatermarkStudioViewModel
 * set as DataContext, which supplies the editor values, preview image, page data and busy state
 * through bindings. BuildLayout runs from the constructor and registers the controls needed later
 * in a name scope; the private properties at the end find them again by name. When the window
 * opens it clamps its size to the screen, arranges the workspace for the current client size,
 * starts the view model and then releases a start-up guard on scrolling. Resizing reflows the
 * workspace and refits the preview. Apply closes the window with the options ApplyDraft returns,
 * and Cancel closes it with null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Pelritor.App.ViewModels;
using Pelritor.Core.Presets;
using System;
using System.Linq;
using Avalonia.Automation;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Controls.Templates;
using Avalonia.Threading;

namespace Pelritor.App.Views;

public partial class WatermarkStudioWindow : Window
{
    /// <summary>
    /// True from construction until a background-priority callback runs after the first open; while
    /// set, the ControlsPane handler marks bring-into-view requests handled. That callback is
    /// posted only if the window is still visible after StartAsync, so otherwise the flag stays
    /// true.
    /// </summary>
    private bool _initializing = true;

    /// <summary>
    /// InitializeComponent must run first, because every handler attached below reaches controls
    /// through the name lookups that BuildLayout sets up.
    /// </summary>
    public WatermarkStudioWindow()
    {
        InitializeComponent();
        Services.Motion.Track(this);
        // The opening steps are ordered: size clamp, then layout for the clamped size, then the
        // view model start, then focus and the deferred scroll reset.
        Opened += async (_, _) =>
        {
            // Falls back to the primary screen when the window's own screen cannot be determined;
            // with neither, the size is left as BuildLayout set it.
            var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
            if (screen is not null)
            {
                // WorkingArea is in physical pixels, so dividing by Scaling gives
                // device-independent units, less a 32 by 48 allowance. For example, a 1920 by 1080
                // working area at scaling 1.5 gives 1248 by 672.
                var usableWidth = screen.WorkingArea.Width / screen.Scaling - 32;
                var usableHeight = screen.WorkingArea.Height / screen.Scaling - 48;
                // Minimums only shrink here, to fit the usable area, and not below 320 by 240
                // unless they were already lower. With the 1248 by 672 example, MinWidth stays 560
                // and MinHeight stays 360; with a usable width of 500, MinWidth drops to 500.
                MinWidth = Math.Min(MinWidth, Math.Max(320, usableWidth));
                MinHeight = Math.Min(MinHeight, Math.Max(240, usableHeight));
                // Width and Height shrink to the usable area but never grow; with the example, the
                // 1120 by 800 defaults become 1120 by 672.
                Width = Math.Min(Width, usableWidth);
                Height = Math.Min(Height, usableHeight);
            }
            ArrangeWorkspace();
            // StartAsync is awaited before focus is set, so the window may already be closed when
            // it completes; the IsVisible check skips the focus and scroll steps in that case.
            if (DataContext is WatermarkStudioViewModel vm) await vm.StartAsync();
            if (IsVisible)
            {
                StudioEnabledToggle.Focus();
                // Once pending layout passes have run, scroll the controls back to
                // the top and stop suppressing bring-into-view requests.
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    if (IsVisible) ControlsPane.ScrollToHome();
                    _initializing = false;
                }, Avalonia.Threading.DispatcherPriority.Background);
            }
        };
        // Every window resize re-runs the full arrange pass, which ends by refitting the preview.
        SizeChanged += (_, _) => ArrangeWorkspace();
        // A change in the viewport's size without a window resize still refits the preview, for
        // instance when ArrangeWorkspace shows or hides panes or changes paddings.
        PreviewViewport.SizeChanged += (_, _) => FitPreview();
        // Direct and bubbling requests from ControlsPane and its descendants are marked handled
        // during start-up. Because handledEventsToo is false, requests already handled elsewhere
        // are left alone.
        ControlsPane.AddHandler(RequestBringIntoViewEvent, (_, e) =>
        {
            if (_initializing) e.Handled = true;
        }, RoutingStrategies.Direct | RoutingStrategies.Bubble, handledEventsToo: false);
        // The view model is disposed when the window closes, so a closed window leaves its
        // DataContext disposed.
        Closed += (_, _) => (DataContext as WatermarkStudioViewModel)?.Dispose();
    }

    /// <summary>
    /// Applies two independent breakpoints from ClientSize. A height under 600 tightens paddings,
    /// margins and control heights and hides the secondary texts, and a width under 700 collapses
    /// the workspace to one column. Every affected value is set in both branches, so repeated calls
    /// reach the same layout for the same size and toggle state.
    /// </summary>
    private void ArrangeWorkspace()
    {
        // Workspace comes from a name lookup; if it cannot be found, the method returns before
        // touching any other named control.
        if (Workspace is null) return;
        var compactHeight = ClientSize.Height < 600;
        StudioHeader.Padding = compactHeight ? new Avalonia.Thickness(16, 8) : new Avalonia.Thickness(24, 18);
        StudioTitle.FontSize = compactHeight ? 20 : 24;
        StudioHint.IsVisible = !compactHeight;
        SourceDimensions.IsVisible = !compactHeight;
        SourceLimitHint.IsVisible = !compactHeight;
        Workspace.Margin = compactHeight ? new Avalonia.Thickness(16, 8) : new Avalonia.Thickness(20, 16);
        SourceToolbar.Margin = new Avalonia.Thickness(0, 0, 0, compactHeight ? 4 : 10);
        SourceDetails.Margin = new Avalonia.Thickness(0, 0, 0, compactHeight ? 4 : 10);
        PreviewFooter.Margin = new Avalonia.Thickness(0, compactHeight ? 4 : 10, 0, 0);
        PreviewCanvas.Padding = new Avalonia.Thickness(compactHeight ? 8 : 16);
        ActionsFooter.Padding = compactHeight ? new Avalonia.Thickness(16, 8) : new Avalonia.Thickness(20, 12);
        ChooseSourceButton.Margin = new Avalonia.Thickness(0, 0, 8, compactHeight ? 0 : 6);
        A4SourceButton.Margin = new Avalonia.Thickness(0, 0, 12, compactHeight ? 0 : 6);
        PageSelector.Margin = new Avalonia.Thickness(0, 0, 0, compactHeight ? 0 : 6);
        PageNumberField.Width = compactHeight ? 80 : 110;
        // In compact height the page field gets fixed sizes. Otherwise ClearValue drops those
        // local values, so the NumericUpDown style's 104 minimum width and the default height
        // apply again, while the 110 width set above stays.
        if (compactHeight)
        {
            PageNumberField.MinWidth = 80;
            PageNumberField.Height = 30;
        }
        else
        {
            PageNumberField.ClearValue(MinWidthProperty);
            PageNumberField.ClearValue(HeightProperty);
        }
        // The five toolbar and compare buttons share one treatment: a fixed height of 30 with
        // smaller padding in compact height, or cleared local values so theme defaults return.
        foreach (var button in new[] { ChooseSourceButton, A4SourceButton, BeforeButton, AfterButton, FitButton })
        {
            if (compactHeight)
            {
                button.MinHeight = button.Height = 30;
                button.Padding = new Avalonia.Thickness(10, 4);
            }
            else
            {
                button.ClearValue(MinHeightProperty);
                button.ClearValue(HeightProperty);
                button.ClearValue(PaddingProperty);
            }
        }
        // The width breakpoints give three column layouts: under 700 a single star column, under
        // 1000 a 280-wide controls column, and otherwise 340, each followed by a 20 gap before the
        // preview. At 850 wide, for example, the string is 280,20,*; at 650 both panes share
        // column 0.
        var compact = ClientSize.Width < 700;
        Workspace.ColumnDefinitions = ColumnDefinitions.Parse(compact ? "*" : ClientSize.Width < 1000 ? "280,20,*" : "340,20,*");
        Workspace.RowDefinitions = RowDefinitions.Parse("*");
        Grid.SetColumn(PreviewPane, compact ? 0 : 2);
        Grid.SetRow(PreviewPane, 0);
        // In one column the two panes overlap in the same cell, so exactly one is visible: the
        // controls when CompactControlsToggle is checked and the preview otherwise. In two columns
        // both are visible and the toggle is hidden, but its checked state is kept for the next
        // switch to one column.
        CompactControlsToggle.IsVisible = compact;
        ControlsPane.IsVisible = !compact || CompactControlsToggle.IsChecked == true;
        PreviewPane.IsVisible = !compact || CompactControlsToggle.IsChecked != true;
        // Refits after the column change, since the preview area may have changed size.
        FitPreview();
    }
    /// <summary>
    /// Passes the viewport size less 20 in each direction, floored at 80, to the view model. A 500
    /// by 60 viewport, for instance, is passed as 480 by 80; before the first layout the bounds are
    /// zero and both values are 80.
    /// </summary>
    private void FitPreview()
    {
        if (DataContext is WatermarkStudioViewModel vm)
            vm.FitPreview(Math.Max(80, PreviewViewport.Bounds.Width - 20), Math.Max(80, PreviewViewport.Bounds.Height - 20));
    }
    /// <summary>
    /// Only the first picked file is used, and only when the storage item has a local file-system
    /// path; a cancelled picker returns no files and nothing is loaded.
    /// </summary>
    private async void OnBrowseSource(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not WatermarkStudioViewModel vm) return;
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("PDF / PNG / JPG / WebP / BMP / TIFF") { Patterns = ["*.pdf", "*.png", "*.jpg", "*.jpeg", "*.webp", "*.bmp", "*.tif", "*.tiff"] }]
        });
        // The window may have been closed while the picker was open; act only
        // while it is still visible.
        if (IsVisible && files.FirstOrDefault()?.TryGetLocalPath() is { } path)
            await vm.LoadSourceAsync(path);
    }
    /// <summary>
    /// Same picker flow as OnBrowseSource without PDF. The chosen path goes straight into the
    /// editor's logo path, which the logo text box also shows through its binding.
    /// </summary>
    private async void OnBrowseLogo(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not WatermarkStudioViewModel vm) return;
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("PNG / JPG / WebP / BMP / TIFF")
            {
                Patterns = ["*.png", "*.jpg", "*.jpeg", "*.webp", "*.bmp", "*.tif", "*.tiff"]
            }]
        });
        if (IsVisible && files.FirstOrDefault()?.TryGetLocalPath() is { } path)
            vm.Editor.WatermarkLogoPath = path;
    }
    /// <summary>
    /// Clearing the logo writes an empty string, not null, to the bound path.
    /// </summary>
    private void OnRemoveLogo(object? sender, RoutedEventArgs e)
    {
        if (DataContext is WatermarkStudioViewModel vm) vm.Editor.WatermarkLogoPath = "";
    }
    /// <summary>
    /// Each swatch carries its hex string in Tag, set by CreateSwatch. That string becomes the
    /// editor colour, which the colour text box shows through its binding.
    /// </summary>
    private void OnColor(object? sender, RoutedEventArgs e)
    {
        if (DataContext is WatermarkStudioViewModel vm &&
            sender is Button { Tag: string color })
            vm.Editor.WatermarkColor = color;
    }
    private async void OnA4(object? sender, RoutedEventArgs e)
    { if (DataContext is WatermarkStudioViewModel vm) await vm.UseA4Async(); }
    /// <summary>
    /// Before and After only flip ShowBefore; the selected class on the two buttons follows that
    /// value through their class bindings.
    /// </summary>
    private void OnBefore(object? sender, RoutedEventArgs e)
    { if (DataContext is WatermarkStudioViewModel vm) vm.ShowBefore = true; }
    private void OnAfter(object? sender, RoutedEventArgs e)
    { if (DataContext is WatermarkStudioViewModel vm) vm.ShowBefore = false; }
    /// <summary>
    /// Zoom is set back to 100 first, then the current viewport size is passed to the view model
    /// again.
    /// </summary>
    private void OnFit(object? sender, RoutedEventArgs e)
    {
        if (DataContext is WatermarkStudioViewModel vm) { vm.ZoomPercent = 100; FitPreview(); }
    }
    /// <summary>
    /// The toggle's IsChecked has already changed when Click is raised, so ArrangeWorkspace sees
    /// the newly chosen pane.
    /// </summary>
    private void OnToggleCompactControls(object? sender, RoutedEventArgs e) => ArrangeWorkspace();
    /// <summary>
    /// When ApplyDraft returns null, the window stays open with its current values; a non-null
    /// result becomes the dialog's result.
    /// </summary>
    private void OnApply(object? sender, RoutedEventArgs e)
    {
        if (DataContext is WatermarkStudioViewModel vm && vm.ApplyDraft() is { } options)
            Close(options);
    }
    /// <summary>
    /// Null is the dialog result for a cancel; the Cancel button is marked IsCancel, so the Escape
    /// key raises this too.
    /// </summary>
    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);

    /// <summary>
    /// The template builds a new 3 by 3 UniformGrid on each use, so the positions list lays out up
    /// to nine items as a grid in item order.
    /// </summary>
    private static readonly ITemplate<Panel?> PositionGridPanel =
        new FuncTemplate<Panel?>(() => new UniformGrid { Rows = 3, Columns = 3 });

    /// <summary>
    /// Each position item is shown by its Label property, centred and wrapped at font size 12
    /// within its grid cell.
    /// </summary>
    private static readonly IDataTemplate PositionLabelTemplate =
        new FuncDataTemplate<object>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Label"),
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            FontSize = 12
        });

    /// <summary>
    /// Builds the whole visual tree, its styles and the window settings, registering the controls
    /// needed later in a fresh name scope. The scope is attached to the window and completed only
    /// after all three sections are built, so every Register call happens within this method's call
    /// tree.
    /// </summary>
    private void BuildLayout()
    {
        var nameScope = new NameScope();

        // The window title, background and most texts come from resource keys through
        // BindResource, so they follow later changes to those resources.
        BindResource(this, TitleProperty, "watermark.studio.title");
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://HexFile/Assets/Icons/hex-file-shell.ico")));
        // These defaults are what the Opened handler later clamps to the screen.
        Width = 1120;
        Height = 800;
        MinWidth = 560;
        MinHeight = 360;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        BindResource(this, BackgroundProperty, "PageBrush");

        // Spin buttons are hidden on every NumericUpDown in the window, and each gets a minimum
        // width of 104 unless a local value overrides it, as ArrangeWorkspace does for the page
        // field.
        Styles.Add(new Style(x => x.OfType<NumericUpDown>())
        {
            Setters =
            {
                new Setter(Layoutable.MinWidthProperty, 104d),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(NumericUpDown.ShowButtonSpinnerProperty, false),
            },
        });
        // Applies only to items inside a list box carrying the watermark-positions class, giving
        // each grid cell a minimum height of 48 and centred content.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("watermark-positions").Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(Layoutable.MinHeightProperty, 48d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(5)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            },
        });
        // The "selected" class is toggled by BindClass on the before and after buttons, so exactly
        // one of the two takes the accent brushes, following ShowBefore.
        Styles.Add(new Style(x => x.OfType<Button>().Class("compare").Class("selected"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("AccentSoftBrush")),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("AccentStrongBrush")),
            },
        });
        // Swatches are 32 by 32 with a corner radius of half that, which draws them as circles.
        Styles.Add(new Style(x => x.OfType<Button>().Class("swatch"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 32d),
                new Setter(Layoutable.HeightProperty, 32d),
                new Setter(Layoutable.MinWidthProperty, 32d),
                new Setter(Layoutable.MinHeightProperty, 32d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(16)),
            },
        });

        // Three rows: the header in row 0 by default, the workspace stretching in row 1, and the
        // action footer in row 2; each builder sets its own row.
        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        Content = root;
        root.Children.Add(BuildHeader(nameScope));
        root.Children.Add(BuildWorkspace(nameScope));
        root.Children.Add(BuildActionsFooter(nameScope));

        // Attaching the scope to the window is what lets the Named lookups below resolve; Complete
        // marks that no more names will be added.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// ArrangeWorkspace later changes the header's padding, title size and hint visibility; the
    /// initial values here match its non-compact branch.
    /// </summary>
    private Border BuildHeader(INameScope nameScope)
    {
        var header = Register(nameScope, new Border
        {
            Padding = new Thickness(24, 18, 24, 18),
            BorderThickness = new Thickness(0, 0, 0, 1),
        }, "StudioHeader");
        BindResource(header, Border.BorderBrushProperty, "SubtleBorderBrush");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        header.Child = grid;

        var titles = new StackPanel { Spacing = 4 };
        grid.Children.Add(titles);

        var title = Register(nameScope, new TextBlock { FontSize = 24, FontWeight = FontWeight.SemiBold }, "StudioTitle");
        BindResource(title, TextBlock.TextProperty, "watermark.studio.title");
        titles.Children.Add(title);

        var hint = Register(nameScope, new TextBlock { TextWrapping = TextWrapping.Wrap }, "StudioHint");
        hint.Classes.Add("caption");
        // Unlike most texts, the hint is bound to the view model's PreviewHint rather than to a
        // resource.
        hint.Bind(TextBlock.TextProperty, new Binding("PreviewHint"));
        titles.Children.Add(hint);

        var enabled = Register(nameScope, new CheckBox
        {
            MaxWidth = 250,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 0, 0),
        }, "StudioEnabledToggle");
        // This checkbox is the control focused once the window has opened.
        Grid.SetColumn(enabled, 1);
        BindResource(enabled, ContentControl.ContentProperty, "watermark.enabled");
        enabled.Bind(ToggleButton.IsCheckedProperty, new Binding("Editor.WatermarkEnabled"));
        grid.Children.Add(enabled);

        return header;
    }

    private Grid BuildWorkspace(INameScope nameScope)
    {
        // Initial columns match the widest breakpoint in ArrangeWorkspace, which replaces them on
        // each arrange pass.
        var workspace = Register(nameScope, new Grid
        {
            Margin = new Thickness(20, 16, 20, 16),
            ColumnDefinitions = new ColumnDefinitions("340,20,*"),
        }, "Workspace");
        Grid.SetRow(workspace, 1);

        workspace.Children.Add(BuildControlsPane(nameScope));
        workspace.Children.Add(BuildPreviewPane(nameScope));

        return workspace;
    }

    private ScrollViewer BuildControlsPane(INameScope nameScope)
    {
        // Holds the content, appearance and placement groups plus the validation message in one
        // vertically scrolling stack; horizontal scrolling is disabled, so content is measured to
        // the pane width.
        var pane = Register(nameScope, new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        }, "ControlsPane");

        var groups = new StackPanel { Spacing = 18, Margin = new Thickness(0, 0, 10, 0) };
        pane.Content = groups;

        var contentGroup = new StackPanel { Spacing = 9 };
        groups.Children.Add(contentGroup);

        var contentHeader = new TextBlock { FontSize = 17, FontWeight = FontWeight.SemiBold };
        BindResource(contentHeader, TextBlock.TextProperty, "watermark.group.content");
        contentGroup.Children.Add(contentHeader);

        // The template list and the selected template both come from Editor; the placeholder shows
        // while nothing is selected.
        var templates = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        templates.Bind(ItemsControl.ItemsSourceProperty, new Binding("Editor.WatermarkTemplates"));
        templates.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Editor.WatermarkTemplate"));
        BindResource(templates, ComboBox.PlaceholderTextProperty, "watermark.template");
        BindResource(templates, AutomationProperties.NameProperty, "watermark.template");
        contentGroup.Children.Add(templates);

        contentGroup.Children.Add(CreateLabel("watermark.text"));
        // Multi-line, wrapping text, with input limited to 1000 characters.
        var text = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 76,
            MaxLength = 1000,
        };
        text.Bind(TextBox.TextProperty, new Binding("Editor.WatermarkText"));
        BindResource(text, AutomationProperties.NameProperty, "watermark.text");
        contentGroup.Children.Add(text);

        contentGroup.Children.Add(CreateLabel("watermark.logo"));
        // The logo path can be typed directly as well as set by Browse or cleared by Remove.
        var logo = new TextBox();
        logo.Bind(TextBox.TextProperty, new Binding("Editor.WatermarkLogoPath"));
        BindResource(logo, AutomationProperties.NameProperty, "watermark.logo");
        contentGroup.Children.Add(logo);

        var logoButtons = new WrapPanel();
        var browseLogo = new Button { Margin = new Thickness(0, 0, 8, 0) };
        BindResource(browseLogo, ContentControl.ContentProperty, "watermark.browse");
        browseLogo.Click += OnBrowseLogo;
        logoButtons.Children.Add(browseLogo);
        var removeLogo = new Button();
        BindResource(removeLogo, ContentControl.ContentProperty, "watermark.remove_logo");
        removeLogo.Click += OnRemoveLogo;
        logoButtons.Children.Add(removeLogo);
        contentGroup.Children.Add(logoButtons);

        groups.Children.Add(BuildAppearanceGroup());
        groups.Children.Add(BuildPlacementGroup());

        var validation = new TextBlock { TextWrapping = TextWrapping.Wrap };
        validation.Classes.Add("caption");
        validation.Classes.Add("danger");
        validation.Bind(TextBlock.TextProperty, new Binding("Editor.WatermarkError"));
        // The message is shown only while Editor.WatermarkError is non-null; an empty string
        // still counts as non-null and keeps the block visible.
        validation.Bind(IsVisibleProperty, new Binding("Editor.WatermarkError") { Converter = ObjectConverters.IsNotNull });
        groups.Children.Add(validation);

        return pane;
    }

    private Expander BuildAppearanceGroup()
    {
        // Expanded by default. The relative-size row and the fixed font-size row bind their
        // visibility to the same flag, one of them negated, so exactly one of the two shows.
        var appearance = new Expander { IsExpanded = true, HorizontalAlignment = HorizontalAlignment.Stretch };
        BindResource(appearance, HeaderedContentControl.HeaderProperty, "watermark.group.appearance");

        var panel = new StackPanel { Spacing = 10, Margin = new Thickness(0, 10, 0, 0) };
        appearance.Content = panel;

        panel.Children.Add(CreateLabel("watermark.font"));
        var font = new TextBox();
        font.Bind(TextBox.TextProperty, new Binding("Editor.WatermarkFontFamily"));
        BindResource(font, AutomationProperties.NameProperty, "watermark.font");
        panel.Children.Add(font);

        panel.Children.Add(CreateLabel("watermark.color"));
        // Seven characters fit a # followed by six hex digits, the form every swatch string here
        // uses.
        var color = new TextBox { MaxLength = 7 };
        color.Bind(TextBox.TextProperty, new Binding("Editor.WatermarkColor"));
        BindResource(color, AutomationProperties.NameProperty, "watermark.color");
        panel.Children.Add(color);

        // Only the last swatch is created without a right margin.
        var swatches = new WrapPanel();
        swatches.Children.Add(CreateSwatch("#374151", true));
        swatches.Children.Add(CreateSwatch("#FFFFFF", true));
        swatches.Children.Add(CreateSwatch("#B94637", true));
        swatches.Children.Add(CreateSwatch("#286C80", true));
        swatches.Children.Add(CreateSwatch("#527E66", true));
        swatches.Children.Add(CreateSwatch("#8570AE", false));
        panel.Children.Add(swatches);

        var relative = new CheckBox();
        BindResource(relative, ContentControl.ContentProperty, "watermark.relative");
        relative.Bind(ToggleButton.IsCheckedProperty, new Binding("Editor.WatermarkUseRelativeSize"));
        panel.Children.Add(relative);

        var relativeSize = new StackPanel { Spacing = 5 };
        relativeSize.Bind(IsVisibleProperty, new Binding("Editor.WatermarkUseRelativeSize"));
        relativeSize.Children.Add(CreateLabel("watermark.relative_size"));
        relativeSize.Children.Add(CreateSliderRow("Editor.WatermarkRelativeSize", 1, 100, 1, "watermark.relative_size"));
        panel.Children.Add(relativeSize);

        var fontSize = new StackPanel { Spacing = 5 };
        fontSize.Bind(IsVisibleProperty, new Binding("!Editor.WatermarkUseRelativeSize"));
        fontSize.Children.Add(CreateLabel("watermark.font_size"));
        // The fixed font size accepts 4 to 512 in whole steps.
        var fontSizeField = new NumericUpDown
        {
            Minimum = 4,
            Maximum = 512,
            Increment = 1,
            FormatString = "0",
        };
        fontSizeField.Bind(NumericUpDown.ValueProperty, new Binding("Editor.WatermarkFontSize"));
        BindResource(fontSizeField, AutomationProperties.NameProperty, "watermark.font_size");
        fontSize.Children.Add(fontSizeField);
        panel.Children.Add(fontSize);

        panel.Children.Add(CreateLabel("watermark.opacity"));
        panel.Children.Add(CreateSliderRow("Editor.WatermarkOpacity", 1, 100, 1, "watermark.opacity"));

        panel.Children.Add(CreateLabel("watermark.rotation"));
        // Rotation runs from -180 to 180; the step of 5 applies only to the numeric field's
        // increment, because CreateSliderRow sets no step on the slider.
        panel.Children.Add(CreateSliderRow("Editor.WatermarkRotation", -180, 180, 5, "watermark.rotation"));

        return appearance;
    }

    private Expander BuildPlacementGroup()
    {
        // Placement settings: a 3 by 3 position picker, a margin from 0 to 45 and a tiling flag.
        var placement = new Expander { IsExpanded = true, HorizontalAlignment = HorizontalAlignment.Stretch };
        BindResource(placement, HeaderedContentControl.HeaderProperty, "watermark.group.placement");

        var panel = new StackPanel { Spacing = 10, Margin = new Thickness(0, 10, 0, 0) };
        placement.Content = panel;

        var positions = new ListBox { SelectionMode = SelectionMode.Single };
        positions.Classes.Add("watermark-positions");
        positions.Bind(ItemsControl.ItemsSourceProperty, new Binding("Editor.WatermarkPositions"));
        positions.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Editor.WatermarkPosition"));
        BindResource(positions, AutomationProperties.NameProperty, "watermark.position");
        // The items panel and item template are the shared static instances above, which build a
        // new grid and a new text block for each use.
        positions.ItemsPanel = PositionGridPanel;
        positions.ItemTemplate = PositionLabelTemplate;
        panel.Children.Add(positions);

        panel.Children.Add(CreateLabel("watermark.margin"));
        var margin = new NumericUpDown
        {
            Minimum = 0,
            Maximum = 45,
            Increment = 1,
            FormatString = "0",
        };
        margin.Bind(NumericUpDown.ValueProperty, new Binding("Editor.WatermarkMargin"));
        BindResource(margin, AutomationProperties.NameProperty, "watermark.margin");
        panel.Children.Add(margin);

        var tile = new CheckBox();
        BindResource(tile, ContentControl.ContentProperty, "watermark.tile");
        tile.Bind(ToggleButton.IsCheckedProperty, new Binding("Editor.WatermarkTile"));
        panel.Children.Add(tile);

        return placement;
    }

    private Grid BuildPreviewPane(INameScope nameScope)
    {
        // Four rows: source toolbar, source details with the before/after switch, the preview
        // canvas filling the rest, and the zoom footer. Column 2 is its place in the two-column
        // layout; ArrangeWorkspace moves it to column 0 in the single-column layout.
        var preview = Register(nameScope, new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto") }, "PreviewPane");
        Grid.SetColumn(preview, 2);

        var toolbar = Register(nameScope, new WrapPanel { Margin = new Thickness(0, 0, 0, 10) }, "SourceToolbar");
        preview.Children.Add(toolbar);

        var chooseSource = Register(nameScope, new Button { Margin = new Thickness(0, 0, 8, 6) }, "ChooseSourceButton");
        BindResource(chooseSource, ContentControl.ContentProperty, "watermark.preview.choose");
        chooseSource.Click += OnBrowseSource;
        toolbar.Children.Add(chooseSource);

        var a4Source = Register(nameScope, new Button { Margin = new Thickness(0, 0, 12, 6) }, "A4SourceButton");
        BindResource(a4Source, ContentControl.ContentProperty, "watermark.preview.a4");
        a4Source.Click += OnA4;
        toolbar.Children.Add(a4Source);

        var pageSelector = Register(nameScope, new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 6),
        }, "PageSelector");
        toolbar.Children.Add(pageSelector);

        var pageLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        BindResource(pageLabel, TextBlock.TextProperty, "watermark.preview.page");
        pageSelector.Children.Add(pageLabel);

        // The page field's maximum follows PageCount, so it is clamped to the last page, and the
        // minimum is 1.
        var pageNumber = Register(nameScope, new NumericUpDown
        {
            Minimum = 1,
            Increment = 1,
            FormatString = "0",
            Width = 110,
        }, "PageNumberField");
        pageNumber.Bind(NumericUpDown.ValueProperty, new Binding("PageNumber"));
        pageNumber.Bind(NumericUpDown.MaximumProperty, new Binding("PageCount"));
        BindResource(pageNumber, AutomationProperties.NameProperty, "watermark.preview.page");
        pageSelector.Children.Add(pageNumber);

        var pageCount = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        // Shows the count after a slash, for example / 12 when PageCount is 12.
        pageCount.Bind(TextBlock.TextProperty, new Binding("PageCount") { StringFormat = "/ {0}" });
        pageSelector.Children.Add(pageCount);

        var details = Register(nameScope, new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 10),
        }, "SourceDetails");
        Grid.SetRow(details, 1);
        preview.Children.Add(details);

        var sourceInfo = new StackPanel { Spacing = 2 };
        details.Children.Add(sourceInfo);

        var sourceName = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        sourceName.Bind(TextBlock.TextProperty, new Binding("SourceName"));
        // Long file names are trimmed with an ellipsis; the tooltip repeats the dimensions text,
        // which is hidden in compact height.
        sourceName.Bind(ToolTip.TipProperty, new Binding("PreviewDimensions"));
        sourceInfo.Children.Add(sourceName);

        var dimensions = Register(nameScope, new TextBlock(), "SourceDimensions");
        dimensions.Classes.Add("caption");
        dimensions.Bind(TextBlock.TextProperty, new Binding("PreviewDimensions"));
        sourceInfo.Children.Add(dimensions);

        var compare = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(compare, 1);
        details.Children.Add(compare);

        var before = Register(nameScope, new Button(), "BeforeButton");
        before.Classes.Add("compare");
        // The before and after class bindings are negations of each other, so the pair shows one
        // selected button at a time.
        before.BindClass("selected", new Binding("ShowBefore"), null);
        BindResource(before, ContentControl.ContentProperty, "watermark.preview.before");
        before.Click += OnBefore;
        compare.Children.Add(before);

        var after = Register(nameScope, new Button(), "AfterButton");
        after.Classes.Add("compare");
        after.BindClass("selected", new Binding("!ShowBefore"), null);
        BindResource(after, ContentControl.ContentProperty, "watermark.preview.after");
        after.Click += OnAfter;
        compare.Children.Add(after);

        // ArrangeWorkspace halves this padding to 8 in compact height.
        var canvas = Register(nameScope, new Border
        {
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16),
        }, "PreviewCanvas");
        Grid.SetRow(canvas, 2);
        BindResource(canvas, Border.BackgroundProperty, "SurfaceAltBrush");
        BindResource(canvas, Border.BorderBrushProperty, "SubtleBorderBrush");
        BindResource(canvas, ToolTip.TipProperty, "watermark.preview.source_limit");
        preview.Children.Add(canvas);

        var canvasGrid = new Grid();
        canvas.Child = canvasGrid;

        var viewport = Register(nameScope, new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        }, "PreviewViewport");
        canvasGrid.Children.Add(viewport);

        // The image size is taken from PreviewWidth and PreviewHeight, and Fill stretches the
        // bitmap to that size, so the view model's values decide the displayed size; when they
        // exceed the viewport, the scroll viewer scrolls.
        var image = new Image
        {
            Stretch = Stretch.Fill,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        image.Bind(Image.SourceProperty, new Binding("PreviewImage"));
        image.Bind(WidthProperty, new Binding("PreviewWidth"));
        image.Bind(HeightProperty, new Binding("PreviewHeight"));
        viewport.Content = image;

        // The loading overlay sits in the same grid cell as the viewport and is added after it, so
        // it is drawn on top of the preview while IsBusy is true.
        var loading = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 8, 14, 8),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        BindResource(loading, Border.BackgroundProperty, "SurfaceBrush");
        loading.Bind(IsVisibleProperty, new Binding("IsBusy"));
        var loadingText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        BindResource(loadingText, TextBlock.TextProperty, "watermark.preview.loading");
        loading.Child = loadingText;
        canvasGrid.Children.Add(loading);

        var footer = Register(nameScope, new StackPanel
        {
            Spacing = 6,
            Margin = new Thickness(0, 10, 0, 0),
        }, "PreviewFooter");
        Grid.SetRow(footer, 3);
        preview.Children.Add(footer);

        var zoomRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        footer.Children.Add(zoomRow);

        var zoomLabel = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0),
        };
        BindResource(zoomLabel, TextBlock.TextProperty, "watermark.preview.zoom");
        zoomRow.Children.Add(zoomLabel);

        // Zoom is a percentage from 50 to 300 bound to the view model's ZoomPercent.
        var zoom = new Slider
        {
            Minimum = 50,
            Maximum = 300,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(zoom, 1);
        zoom.Bind(RangeBase.ValueProperty, new Binding("ZoomPercent"));
        BindResource(zoom, AutomationProperties.NameProperty, "watermark.preview.zoom");
        zoomRow.Children.Add(zoom);

        var fit = Register(nameScope, new Button { Margin = new Thickness(12, 0, 0, 0) }, "FitButton");
        Grid.SetColumn(fit, 2);
        BindResource(fit, ContentControl.ContentProperty, "watermark.preview.fit");
        fit.Click += OnFit;
        zoomRow.Children.Add(fit);

        // Preview errors are shown like the validation message, visible whenever PreviewError is
        // non-null.
        var previewError = new TextBlock { TextWrapping = TextWrapping.Wrap };
        previewError.Classes.Add("caption");
        previewError.Classes.Add("danger");
        previewError.Bind(TextBlock.TextProperty, new Binding("PreviewError"));
        previewError.Bind(IsVisibleProperty, new Binding("PreviewError") { Converter = ObjectConverters.IsNotNull });
        footer.Children.Add(previewError);

        // The same source-limit text is also the canvas tooltip, so it stays reachable when this
        // hint is hidden in compact height.
        var limitHint = Register(nameScope, new TextBlock { TextWrapping = TextWrapping.Wrap }, "SourceLimitHint");
        limitHint.Classes.Add("caption");
        BindResource(limitHint, TextBlock.TextProperty, "watermark.preview.source_limit");
        footer.Children.Add(limitHint);

        return preview;
    }

    private Border BuildActionsFooter(INameScope nameScope)
    {
        // The compact toggle is docked left, and the cancel and apply buttons fill the rest,
        // aligned right.
        var footer = Register(nameScope, new Border
        {
            Padding = new Thickness(20, 12, 20, 12),
            BorderThickness = new Thickness(0, 1, 0, 0),
        }, "ActionsFooter");
        Grid.SetRow(footer, 2);
        BindResource(footer, Border.BackgroundProperty, "SurfaceBrush");
        BindResource(footer, Border.BorderBrushProperty, "SubtleBorderBrush");

        var dock = new DockPanel();
        footer.Child = dock;

        // Starts hidden; ArrangeWorkspace shows it when the window is too narrow for two columns.
        var compactToggle = Register(nameScope, new ToggleButton
        {
            IsVisible = false,
            Margin = new Thickness(0, 0, 12, 0),
        }, "CompactControlsToggle");
        DockPanel.SetDock(compactToggle, Dock.Left);
        BindResource(compactToggle, ContentControl.ContentProperty, "watermark.configure");
        compactToggle.Click += OnToggleCompactControls;
        dock.Children.Add(compactToggle);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 8,
        };
        dock.Children.Add(actions);

        var cancel = Register(nameScope, new Button { IsCancel = true }, "CancelMarkButton");
        BindResource(cancel, ContentControl.ContentProperty, "common.cancel");
        cancel.Click += OnCancel;
        actions.Children.Add(cancel);

        // As the default button, Enter clicks it; it is enabled only while CanApply is true, and
        // OnApply still keeps the window open when ApplyDraft returns null.
        var apply = Register(nameScope, new Button { IsDefault = true }, "ApplyMarkButton");
        apply.Classes.Add("accent");
        BindResource(apply, ContentControl.ContentProperty, "watermark.apply");
        apply.Click += OnApply;
        apply.Bind(InputElement.IsEnabledProperty, new Binding("CanApply"));
        actions.Children.Add(apply);

        return footer;
    }

    /// <summary>
    /// Color.Parse throws on a string it cannot read, so each swatch string must be a valid colour.
    /// The same string is kept in Tag for OnColor and used as the accessible name.
    /// </summary>
    private Button CreateSwatch(string color, bool withMargin)
    {
        var swatch = new Button
        {
            Background = new ImmutableSolidColorBrush(Color.Parse(color)),
            Tag = color,
        };
        swatch.Classes.Add("swatch");
        swatch.Click += OnColor;
        AutomationProperties.SetName(swatch, color);
        if (withMargin)
        {
            swatch.Margin = new Thickness(0, 0, 8, 0);
        }

        return swatch;
    }

    /// <summary>
    /// Builds a slider and a numeric field bound to the same view-model path, so a change in either
    /// reaches the other through that shared path. The columns give the slider the remaining width,
    /// a 12 gap and 108 for the field. The double limits are cast to decimal for the field, which
    /// shows whole numbers.
    /// </summary>
    private static Grid CreateSliderRow(string path, double minimum, double maximum, decimal increment, string nameKey)
    {
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,12,108") };

        var slider = new Slider
        {
            Minimum = minimum,
            Maximum = maximum,
            VerticalAlignment = VerticalAlignment.Center,
        };
        slider.Bind(RangeBase.ValueProperty, new Binding(path));
        BindResource(slider, AutomationProperties.NameProperty, nameKey);
        row.Children.Add(slider);

        var field = new NumericUpDown
        {
            Minimum = (decimal)minimum,
            Maximum = (decimal)maximum,
            Increment = increment,
            FormatString = "0",
        };
        Grid.SetColumn(field, 2);
        field.Bind(NumericUpDown.ValueProperty, new Binding(path));
        BindResource(field, AutomationProperties.NameProperty, nameKey);
        row.Children.Add(field);

        return row;
    }

    /// <summary>
    /// A section label styled by the label class, with its text taken from a resource key.
    /// </summary>
    private static TextBlock CreateLabel(string key)
    {
        var label = new TextBlock();
        label.Classes.Add("label");
        BindResource(label, TextBlock.TextProperty, key);
        return label;
    }

    /// <summary>
    /// GetResourceObservable resolves the key from this control upwards and pushes a new value
    /// whenever the resource changes, so the bound property follows those changes.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }

    /// <summary>
    /// Sets Name and registers the element under that same name, so the nameof-based lookups below
    /// find it; registering one name twice in the same scope throws.
    /// </summary>
    private static T Register<T>(INameScope nameScope, T element, string name) where T : StyledElement
    {
        element.Name = name;
        nameScope.Register(name, element);
        return element;
    }

    /// <summary>The layout is built in code; no markup file generates this.</summary>
    private void InitializeComponent() => BuildLayout();

    /// <summary>A control that BuildLayout registered under this name.</summary>
    private T Named<T>(string name) where T : Control => this.FindControl<T>(name)!;

    /// <summary>
    /// Each property runs FindControl again on every access, so ArrangeWorkspace looks every
    /// control up anew on each call; a name that was never registered yields null despite the
    /// non-nullable type.
    /// </summary>
    private Border StudioHeader => Named<Border>(nameof(StudioHeader));
    private TextBlock StudioTitle => Named<TextBlock>(nameof(StudioTitle));
    private TextBlock StudioHint => Named<TextBlock>(nameof(StudioHint));
    private CheckBox StudioEnabledToggle => Named<CheckBox>(nameof(StudioEnabledToggle));
    private Grid Workspace => Named<Grid>(nameof(Workspace));
    private ScrollViewer ControlsPane => Named<ScrollViewer>(nameof(ControlsPane));
    private Grid PreviewPane => Named<Grid>(nameof(PreviewPane));
    private WrapPanel SourceToolbar => Named<WrapPanel>(nameof(SourceToolbar));
    private Button ChooseSourceButton => Named<Button>(nameof(ChooseSourceButton));
    private Button A4SourceButton => Named<Button>(nameof(A4SourceButton));
    private StackPanel PageSelector => Named<StackPanel>(nameof(PageSelector));
    private NumericUpDown PageNumberField => Named<NumericUpDown>(nameof(PageNumberField));
    private Grid SourceDetails => Named<Grid>(nameof(SourceDetails));
    private TextBlock SourceDimensions => Named<TextBlock>(nameof(SourceDimensions));
    private Button BeforeButton => Named<Button>(nameof(BeforeButton));
    private Button AfterButton => Named<Button>(nameof(AfterButton));
    private Border PreviewCanvas => Named<Border>(nameof(PreviewCanvas));
    private ScrollViewer PreviewViewport => Named<ScrollViewer>(nameof(PreviewViewport));
    private StackPanel PreviewFooter => Named<StackPanel>(nameof(PreviewFooter));
    private Button FitButton => Named<Button>(nameof(FitButton));
    private TextBlock SourceLimitHint => Named<TextBlock>(nameof(SourceLimitHint));
    private Border ActionsFooter => Named<Border>(nameof(ActionsFooter));
    private ToggleButton CompactControlsToggle => Named<ToggleButton>(nameof(CompactControlsToggle));
}
