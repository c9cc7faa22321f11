/*
 * Builds the home page in code instead of markup, binding every part to a HomePageViewModel that
 * is expected as the DataContext. InitializeComponent stacks a header, notice banners, the work
 * area and a recent-history section in a four-row grid, and records named controls in a NameScope
 * that it attaches once all builders have run. The work area has two drop targets that share one
 * drag-and-drop wiring: an empty-state zone and a selected-files card, whose visibility alternates
 * with the selection. Click handlers open file, folder and preset pickers, mark the view model
 * busy while they wait, and write results back only if the DataContext is still the same instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using Pelritor.App.Services;
using Pelritor.App.ViewModels.Pages;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Automation;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using Pelritor.App.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace Pelritor.App.Views.Pages;

public partial class HomePage : UserControl
{
    /// <summary>
    /// Static, so it is shared by every HomePage in the process. Interlocked.Exchange moves it from
    /// 0 to 1 exactly once, so only the first drag-enter ever logs.
    /// </summary>
    private static int _dragEnterLogged;

    /// <summary>
    /// InitializeComponent must run first, because it assigns DropZone and SelectedDropZone. Until
    /// then both fields hold the null! placeholder, and AttachDrop would register handlers on null.
    /// </summary>
    public HomePage()
    {
        InitializeComponent();
        AttachDrop(DropZone);
        AttachDrop(SelectedDropZone);
    }

    /// <summary>
    /// Registers enter, over, leave and drop handlers on one zone. The constructor calls it for
    /// both drop targets, so they behave the same. The "over" class set here is only restyled by
    /// the page styles whose selectors name DropZone, so on SelectedDropZone it has no effect from
    /// this file's styles.
    /// </summary>
    private void AttachDrop(Border zone)
    {
        DragDrop.AddDragEnterHandler(zone, (_, e) =>
        {
            // A drop is offered only when the drag carries files and the view model allows
            // editing. A DataContext of any other type also makes canDrop false.
            var canDrop = DraggedFiles.Offered(e.DataTransfer) &&
                          DataContext is HomePageViewModel vm && vm.CanEditSelection;
            // Classes.Set adds or removes "over" to match canDrop, so a rejected drag never turns
            // on the highlight.
            zone.Classes.Set("over", canDrop);
            e.DragEffects = canDrop ? DragDropEffects.Copy : DragDropEffects.None;
            // Exchange returns the previous value, and that value is 0 only on the very first
            // call.
            if (Interlocked.Exchange(ref _dragEnterLogged, 1) == 0)
            {
                // The logged value is whether the drop would be accepted, not a list or count of
                // the files.
                AppHost.Get<ILogger<HomePage>>().LogInformation(
                    "First drag over the drop zone (files: {Files})", canDrop);
            }
        });
        // This runs on every pointer move and recomputes the cursor effect from the current data
        // and CanEditSelection. It leaves the "over" class as the enter handler set it.
        DragDrop.AddDragOverHandler(zone, (_, e) =>
            e.DragEffects = DraggedFiles.Offered(e.DataTransfer) &&
                            DataContext is HomePageViewModel vm && vm.CanEditSelection
                ? DragDropEffects.Copy
                : DragDropEffects.None);
        // Leaving always clears the highlight, whether or not the drag was accepted.
        DragDrop.AddDragLeaveHandler(zone, (_, _) => zone.Classes.Remove("over"));
        // The class is removed first, so the highlight clears even when the checks below reject
        // the drop.
        DragDrop.AddDropHandler(zone, (_, e) =>
        {
            zone.Classes.Remove("over");
            // CanEditSelection is checked again here, because it can differ from its value when
            // the drag entered.
            if (DataContext is not HomePageViewModel vm || !vm.CanEditSelection)
                return;

            // Only the local file paths from DraggedFiles.Local reach the view model. An empty
            // result returns without setting Handled, so the drop counts as ignored.
            var files = DraggedFiles.Local(e.DataTransfer);
            if (files.Count == 0)
                return;

            e.DragEffects = DragDropEffects.Copy;
            vm.AddSelectedFiles(files);
            e.Handled = true;
        });
    }

    /// <summary>
    /// Handles both the empty-state "choose" button and the selection card's "add" button. It is
    /// async void like any event handler, so exceptions other than the three caught below are not
    /// handled here.
    /// </summary>
    private async void OnChooseFiles(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not HomePageViewModel vm || !vm.CanEditSelection
            || TopLevel.GetTopLevel(this) is not { } topLevel)
            return;

        // Set before the await so that controls bound to busy state reflect the open picker. The
        // finally block resets it on every exit path.
        vm.PickerBusy = true;
        try
        {
            // The dialog title comes from the localizer at call time, using the same key as the
            // choose button's label.
            var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                AllowMultiple = true,
                Title = AppHost.Get<ILocalizer>()["home.composer.choose"]
            });
            // The page's DataContext may have been replaced while the picker was open. Results go
            // only to the view model that started the pick, so they never land in another one.
            if (ReferenceEquals(DataContext, vm))
            {
                // TryGetLocalPath yields null for items without a local file-system path, and
                // OfType<string> drops those nulls. If the user cancels, an empty sequence is
                // passed.
                vm.AddSelectedFiles(files
                    .Select(f => f.TryGetLocalPath())
                    .OfType<string>());
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // The notice is set on the view model captured before the await, even if the page has
            // since moved to another DataContext.
            vm.SelectionNotice = AppHost.Get<ILocalizer>()["home.composer.pick_failed"];
        }
        finally
        {
            vm.PickerBusy = false;
        }
    }

    /// <summary>
    /// Asks for exactly one folder through the same guard, busy flag and error handling as
    /// OnChooseFiles.
    /// </summary>
    private async void OnChooseDestination(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not HomePageViewModel vm || !vm.CanEditSelection
            || TopLevel.GetTopLevel(this) is not { } topLevel)
            return;

        vm.PickerBusy = true;
        try
        {
            var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                AllowMultiple = false
            });
            // Busy is cleared as soon as the picker returns, so SetDestination runs with
            // PickerBusy false. The finally block still covers the exception path.
            vm.PickerBusy = false;
            if (ReferenceEquals(DataContext, vm))
            {
                // If the picker was cancelled (empty list) or the folder has no local path, the
                // destination stays as it was.
                if (folders.FirstOrDefault()?.TryGetLocalPath() is { } folder)
                    vm.SetDestination(folder);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            vm.SelectionNotice = AppHost.Get<ILocalizer>()["home.composer.pick_failed"];
        }
        finally
        {
            vm.PickerBusy = false;
        }
    }

    /// <summary>
    /// Needs a real Window as owner, not just any TopLevel, because EditPresetAsync takes one. It
    /// also returns early when the view model yields no draft. This handler has no catch, so a
    /// failure in EditPresetAsync propagates out of the async void handler.
    /// </summary>
    private async void OnEditRecipe(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not HomePageViewModel vm || !vm.CanEditSelection
            || TopLevel.GetTopLevel(this) is not Window owner
            || vm.GetConversionDraft() is not { } draft)
            return;

        vm.PickerBusy = true;
        try
        {
            // The draft object itself goes to the editor, and the returned bool tells whether the
            // user saved.
            var saved = await AppHost.Get<WindowService>().EditPresetAsync(draft, owner);
            vm.PickerBusy = false;
            // The same draft instance handed to the editor is written back, and only when it was
            // saved and the page still shows that view model.
            if (saved && ReferenceEquals(DataContext, vm))
                vm.SetEditedDraft(draft);
        }
        finally
        {
            vm.PickerBusy = false;
        }
    }

    /// <summary>
    /// Opens the radial quick menu for the current selection. It repeats the editability and
    /// non-empty checks, because the button is only gated by IsIdle.
    /// </summary>
    private void OnOpenQuickMenu(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not HomePageViewModel vm || !vm.CanEditSelection || !vm.HasSelection)
            return;

        // The page centre in local coordinates is converted to screen coordinates. For example,
        // Bounds of 800×600 gives the local point (400, 300), and PointToScreen maps it to
        // wherever the page sits on the screen.
        var center = this.PointToScreen(new Point(Bounds.Width / 2, Bounds.Height / 2));
        // A list of plain path strings is built from the selected files, so the menu gets a
        // snapshot instead of the live collection.
        AppHost.Get<RadialController>().ShowForFiles(
            center.X,
            center.Y,
            vm.SelectedFiles.Select(f => f.Path).ToList(),
            false);
    }

    /// <summary>
    /// These are assigned by the Build methods during InitializeComponent and registered in the
    /// NameScope under the same names.
    /// </summary>
    internal Border DropZone = null!;
    internal Button ChooseFilesButton = null!;
    internal Border SelectedDropZone = null!;
    internal ComboBox RecipePicker = null!;
    internal Button ConvertSelectedFiles = null!;

    /// <summary>
    /// Each builder sets its own Grid.Row, so the order the children are added does not decide
    /// their rows. In "Auto,Auto,*,Auto", row 2 (the work area) takes all remaining height. The
    /// NameScope is attached and completed only after every builder has registered its names.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        AddPageStyles();

        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
            RowSpacing = 18
        };
        Content = root;

        root.Children.Add(BuildHeader());
        root.Children.Add(BuildNotices());
        root.Children.Add(BuildWorkArea(nameScope));
        root.Children.Add(BuildRecentSection());

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Adds the styles to this control's Styles, so they apply only inside this page. They are
    /// order-sensitive: in Avalonia, when two styles in one collection set the same property, the
    /// later one wins.
    /// </summary>
    private void AddPageStyles()
    {
        // Base DropZone style. Background changes fade over 200 ms, and transform changes take 300
        // ms with BackEaseOut, which overshoots slightly before settling.
        Styles.Add(new Style(x => x.OfType<Border>().Name("DropZone"))
        {
            Setters =
            {
                new Setter(TransitionsProperty, new Transitions
                {
                    new BrushTransition
                    {
                        // BrushTransition animates between brushes, such as the accent brush the
                        // "over" style swaps in.
                        Property = Border.BackgroundProperty,
                        Duration = TimeSpan.FromMilliseconds(200)
                    },
                    new TransformOperationsTransition
                    {
                        Property = RenderTransformProperty,
                        Duration = TimeSpan.FromMilliseconds(300),
                        Easing = new BackEaseOut()
                    }
                })
            }
        });

        // While a drag hovers, the zone uses accent brushes and grows 1.5%. For example, a
        // 600-pixel-wide zone is drawn about 609 pixels wide, animated by the transform transition
        // above.
        Styles.Add(new Style(x => x.OfType<Border>().Name("DropZone").Class("over"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("AccentSoftBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("AccentBrush")),
                new Setter(RenderTransformProperty, TransformOperations.Parse("scale(1.015)"))
            }
        });

        // When an ancestor Window carries the "reduced-motion" class, the transitions are removed
        // and the transform is forced to none, so the hover scale does not appear. It comes after
        // the "over" style, so its setters win when both match.
        Styles.Add(new Style(x => Selectors.Or(
            x.OfType<Window>().Class("reduced-motion").Descendant().OfType<Border>().Name("DropZone"),
            x.OfType<Window>().Class("reduced-motion").Descendant().OfType<Border>().Name("DropZone").Class("over")))
        {
            // Setting TransitionsProperty to null turns off animation for both the background and
            // the transform.
            Setters =
            {
                new Setter(TransitionsProperty, null),
                new Setter(RenderTransformProperty, TransformOperations.Parse("none"))
            }
        });

        // Base state for the chevron icons in history rows, which point right with no rotation.
        Styles.Add(new Style(x => x.OfType<PathIcon>().Class("chevron"))
        {
            Setters =
            {
                new Setter(RenderTransformProperty, TransformOperations.Parse("rotate(0deg)"))
            }
        });

        // The "open" class turns the chevron 90 degrees to point down. HistoryRowBuilder ties that
        // class to IsFailuresExpanded. No transition is set, so the turn is instant.
        Styles.Add(new Style(x => x.OfType<PathIcon>().Class("chevron").Class("open"))
        {
            Setters =
            {
                new Setter(RenderTransformProperty, TransformOperations.Parse("rotate(90deg)"))
            }
        });
    }

    /// <summary>
    /// Static, because it only creates bindings. Title and Subtitle resolve against the page's
    /// DataContext, which the controls inherit once they are in the tree.
    /// </summary>
    private static Control BuildHeader()
    {
        // The stack panel has no Grid.Row set, so it sits in row 0.
        var header = new StackPanel { Spacing = 6 };

        var title = new TextBlock();
        title.Classes.Add("h1");
        title[!TextBlock.TextProperty] = new Binding("Title");
        header.Children.Add(title);

        var subtitle = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 16
        };
        subtitle.Classes.Add("muted");
        subtitle[!TextBlock.TextProperty] = new Binding("Subtitle");
        header.Children.Add(subtitle);

        return header;
    }

    /// <summary>
    /// Builds two banners, each shown only while its view-model flag is true. Their texts are
    /// dynamic resources looked up by key, so they update when those resources change.
    /// </summary>
    private static Control BuildNotices()
    {
        var notices = new StackPanel { Spacing = 8 };
        // Grid.SetRow(1) places the notices directly under the header.
        Grid.SetRow(notices, 1);

        var accessibilityNotice = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(14, 10)
        };
        accessibilityNotice[!IsVisibleProperty] = new Binding("ShowAccessibilityHint");
        accessibilityNotice[!Border.BackgroundProperty] = new DynamicResourceExtension("AccentFaintBrush");
        accessibilityNotice[!Border.BorderBrushProperty] = new DynamicResourceExtension("AccentSoftBrush");
        accessibilityNotice[!Border.CornerRadiusProperty] = new DynamicResourceExtension("SoftRadius");

        // The button is added before the text and docked Right. DockPanel's last child fills the
        // space that remains, so the wrapping text takes the rest of the width.
        var accessibilityDock = new DockPanel();
        var openAccessibility = new Button
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0)
        };
        DockPanel.SetDock(openAccessibility, Dock.Right);
        openAccessibility.Classes.Add("accent");
        openAccessibility[!ContentControl.ContentProperty] = new DynamicResourceExtension("triggers.open_accessibility");
        openAccessibility[!Button.CommandProperty] = new Binding("OpenAccessibilityCommand");
        accessibilityDock.Children.Add(openAccessibility);

        var accessibilityText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        accessibilityText[!TextBlock.TextProperty] = new DynamicResourceExtension("home.accessibility_needed");
        accessibilityDock.Children.Add(accessibilityText);

        accessibilityNotice.Child = accessibilityDock;
        notices.Children.Add(accessibilityNotice);

        var elevatedNotice = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(14, 10)
        };
        // The elevated-process banner uses DangerBrush for its border, which sets it apart from
        // the accessibility banner's accent border.
        elevatedNotice[!IsVisibleProperty] = new Binding("IsElevated");
        elevatedNotice[!Border.BackgroundProperty] = new DynamicResourceExtension("AccentFaintBrush");
        elevatedNotice[!Border.BorderBrushProperty] = new DynamicResourceExtension("DangerBrush");
        elevatedNotice[!Border.CornerRadiusProperty] = new DynamicResourceExtension("SoftRadius");

        var elevatedDock = new DockPanel();
        var restartButton = new Button
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0)
        };
        DockPanel.SetDock(restartButton, Dock.Right);
        restartButton.Classes.Add("accent");
        restartButton[!ContentControl.ContentProperty] = new DynamicResourceExtension("home.elevated_restart");
        restartButton[!Button.CommandProperty] = new Binding("RestartWithoutElevationCommand");
        elevatedDock.Children.Add(restartButton);

        var elevatedTexts = new StackPanel
        {
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        var elevatedText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        elevatedText[!TextBlock.TextProperty] = new DynamicResourceExtension("home.elevated");
        elevatedTexts.Children.Add(elevatedText);

        // This caption sits under the elevated message and appears only while
        // ElevatedRestartFailed is true.
        var restartFailedText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        restartFailedText.Classes.Add("caption");
        restartFailedText.Classes.Add("danger");
        restartFailedText[!IsVisibleProperty] = new Binding("ElevatedRestartFailed");
        restartFailedText[!TextBlock.TextProperty] = new DynamicResourceExtension("home.elevated_restart_failed");
        elevatedTexts.Children.Add(restartFailedText);

        elevatedDock.Children.Add(elevatedTexts);
        elevatedNotice.Child = elevatedDock;
        notices.Children.Add(elevatedNotice);

        return notices;
    }

    /// <summary>
    /// The drop zone and the selection grid share one cell of a single grid. Their opposite
    /// visibility bindings (HasNoSelection and HasSelection) show exactly one of them at a time.
    /// </summary>
    private Control BuildWorkArea(NameScope nameScope)
    {
        var workArea = new Grid();
        Grid.SetRow(workArea, 2);

        workArea.Children.Add(BuildDropZone(nameScope));

        // Column widths "*,22,270" put a 22-pixel gap before a fixed 270-pixel composer. For
        // example, at a width of 900 the files card gets 900 − 22 − 270 = 608 pixels.
        var selectionGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,22,270")
        };
        selectionGrid[!IsVisibleProperty] = new Binding("HasSelection");
        selectionGrid.Children.Add(BuildSelectedFilesCard(nameScope));
        selectionGrid.Children.Add(BuildComposerCard(nameScope));
        workArea.Children.Add(selectionGrid);

        return workArea;
    }

    /// <summary>
    /// Besides returning the zone, it assigns the DropZone field. AttachDrop later reads that
    /// field, so this must run before the constructor calls AttachDrop.
    /// </summary>
    private Control BuildDropZone(NameScope nameScope)
    {
        // Name is set because the page styles select Border.Name("DropZone"). Without it, the
        // hover and reduced-motion styles would not match.
        DropZone = new Border
        {
            Name = "DropZone",
            MinHeight = 260,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(24)
        };
        nameScope.Register("DropZone", DropZone);
        // AllowDrop must be true, or Avalonia does not raise the drag events AttachDrop subscribes
        // to.
        DragDrop.SetAllowDrop(DropZone, true);
        DropZone[!IsVisibleProperty] = new Binding("HasNoSelection");
        DropZone[!Border.BackgroundProperty] = new DynamicResourceExtension("HomeDropBrush");
        DropZone[!Border.BorderBrushProperty] = new DynamicResourceExtension("HomeDropBorderBrush");
        DropZone[!Border.BoxShadowProperty] = new DynamicResourceExtension("HomeDropShadow");
        DropZone[!Border.CornerRadiusProperty] = new DynamicResourceExtension("SoftRadiusLarge");

        var content = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 22,
            MaxWidth = 480
        };

        // The illustration ignores hit testing, so pointer and drag input over it reaches the drop
        // zone underneath.
        var illustration = new Canvas
        {
            Width = 170,
            Height = 116,
            IsHitTestVisible = false
        };

        // The two back cards lean ±13 degrees. RenderTransform rotates around the element's centre
        // by default, so they fan out symmetrically.
        var leftCard = new Border
        {
            Width = 70,
            Height = 88,
            CornerRadius = new CornerRadius(12),
            RenderTransform = TransformOperations.Parse("rotate(-13deg)"),
            BorderThickness = new Thickness(1)
        };
        Canvas.SetLeft(leftCard, 20);
        Canvas.SetTop(leftCard, 17);
        leftCard[!Border.BackgroundProperty] = new DynamicResourceExtension("SurfaceAltBrush");
        leftCard[!Border.BorderBrushProperty] = new DynamicResourceExtension("SubtleBorderBrush");
        illustration.Children.Add(leftCard);

        var rightCard = new Border
        {
            Width = 70,
            Height = 88,
            CornerRadius = new CornerRadius(12),
            RenderTransform = TransformOperations.Parse("rotate(13deg)"),
            BorderThickness = new Thickness(1)
        };
        // The right card's left edge is at 85. With a width of 70 it ends at 155, inside the
        // 170-wide canvas.
        Canvas.SetLeft(rightCard, 85);
        Canvas.SetTop(rightCard, 17);
        rightCard[!Border.BackgroundProperty] = new DynamicResourceExtension("SurfaceAltBrush");
        rightCard[!Border.BorderBrushProperty] = new DynamicResourceExtension("SubtleBorderBrush");
        illustration.Children.Add(rightCard);

        // The front card is added after the side cards, so it draws on top of them. Left 49 plus
        // half its 76 width puts its centre at x = 87.
        var frontCard = new Border
        {
            Width = 76,
            Height = 98,
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1)
        };
        Canvas.SetLeft(frontCard, 49);
        Canvas.SetTop(frontCard, 4);
        frontCard[!Border.BackgroundProperty] = new DynamicResourceExtension("SurfaceBrush");
        frontCard[!Border.BorderBrushProperty] = new DynamicResourceExtension("SubtleBorderBrush");
        frontCard[!Border.BoxShadowProperty] = new DynamicResourceExtension("HomeDropShadow");

        // The icon geometry is looked up once, when the zone is built. It is null if there is no
        // application, the key is missing, or the resource is not a Geometry.
        var folderIcon = new PathIcon
        {
            Data = Application.Current?.FindResource("Icon.Folder") as Geometry,
            Width = 29,
            Height = 29
        };
        folderIcon[!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("AccentBrush");
        frontCard.Child = folderIcon;
        illustration.Children.Add(frontCard);

        // A corner radius of 999 is far more than half of 31, so the badge is drawn as a full
        // circle.
        var plusBadge = new Border
        {
            Width = 31,
            Height = 31,
            CornerRadius = new CornerRadius(999)
        };
        Canvas.SetLeft(plusBadge, 112);
        Canvas.SetTop(plusBadge, 79);
        plusBadge[!Border.BackgroundProperty] = new DynamicResourceExtension("AccentBrush");

        var plusText = new TextBlock
        {
            Text = "+",
            FontSize = 23,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        plusText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("AccentButtonForeground");
        plusBadge.Child = plusText;
        illustration.Children.Add(plusBadge);

        content.Children.Add(illustration);

        // Also registered by name, so it can be found in the page's NameScope.
        ChooseFilesButton = new Button
        {
            Name = "ChooseFilesButton",
            MinWidth = 218,
            MinHeight = 50,
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 16
        };
        nameScope.Register("ChooseFilesButton", ChooseFilesButton);
        ChooseFilesButton.Classes.Add("accent");
        ChooseFilesButton[!ContentControl.ContentProperty] = new DynamicResourceExtension("home.composer.choose");
        // Clicks run OnChooseFiles, while the enabled state follows IsIdle. The handler still
        // checks CanEditSelection itself.
        ChooseFilesButton.Click += OnChooseFiles;
        ChooseFilesButton[!IsEnabledProperty] = new Binding("IsIdle");
        content.Children.Add(ChooseFilesButton);

        var dragHint = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 16
        };
        dragHint.Classes.Add("muted");
        dragHint[!TextBlock.TextProperty] = new DynamicResourceExtension("home.composer.drag_hint");
        content.Children.Add(dragHint);

        DropZone.Child = content;
        return DropZone;
    }

    /// <summary>
    /// Assigns SelectedDropZone, which AttachDrop wires the same way as DropZone. Its Grid.Column
    /// is left at 0, the star-sized column of the selection grid.
    /// </summary>
    private Control BuildSelectedFilesCard(NameScope nameScope)
    {
        SelectedDropZone = new Border
        {
            Name = "SelectedDropZone",
            Padding = new Thickness(20)
        };
        nameScope.Register("SelectedDropZone", SelectedDropZone);
        SelectedDropZone.Classes.Add("card");
        // Without AllowDrop, files could not be dropped onto the list of already selected files.
        DragDrop.SetAllowDrop(SelectedDropZone, true);

        var layout = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 14
        };

        var headerRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8
        };
        // The header row's star column holds the summary, and the Auto column holds the add
        // button.
        var summary = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 18,
            VerticalAlignment = VerticalAlignment.Center
        };
        summary[!TextBlock.TextProperty] = new Binding("SelectionSummary");
        headerRow.Children.Add(summary);

        // The add button reuses OnChooseFiles, so files added here are appended through
        // AddSelectedFiles exactly like the first pick.
        var addButton = new Button();
        Grid.SetColumn(addButton, 1);
        addButton[!ContentControl.ContentProperty] = new DynamicResourceExtension("home.composer.add");
        addButton.Click += OnChooseFiles;
        addButton[!IsEnabledProperty] = new Binding("IsIdle");
        headerRow.Children.Add(addButton);
        layout.Children.Add(headerRow);

        var filesScroller = new ScrollViewer
        {
            MaxHeight = 360,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        Grid.SetRow(filesScroller, 1);
        // Each HomeSelectedFile becomes a row built by BuildFolderItem. The vertical
        // scroller, capped at 360 pixels as the page itself scrolls, keeps a long selection from
        // pushing the clear button and the convert button far down.
        var filesList = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<HomeSelectedFile>((_, _) => BuildFolderItem())
        };
        filesList[!ItemsControl.ItemsSourceProperty] = new Binding("SelectedFiles");
        filesScroller.Content = filesList;
        layout.Children.Add(filesScroller);

        // Row 2 keeps the clear button under the scroller. Both the button and its command are
        // tied to view-model state (IsIdle and ClearSelectionCommand).
        var clearButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(6, 4)
        };
        Grid.SetRow(clearButton, 2);
        clearButton.Classes.Add("ghost");
        clearButton[!ContentControl.ContentProperty] = new DynamicResourceExtension("home.composer.clear_selection");
        clearButton[!Button.CommandProperty] = new Binding("ClearSelectionCommand");
        clearButton[!IsEnabledProperty] = new Binding("IsIdle");
        layout.Children.Add(clearButton);

        SelectedDropZone.Child = layout;
        return SelectedDropZone;
    }

    /// <summary>
    /// Builds the right-hand card with the target recipe, the destination, extra options, job
    /// progress and the action buttons. Its middle row scrolls, so the actions in the last row stay
    /// visible.
    /// </summary>
    private Control BuildComposerCard(NameScope nameScope)
    {
        var card = new Border { Padding = new Thickness(20) };
        Grid.SetColumn(card, 2);
        card.Classes.Add("card");

        var layout = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 16
        };

        var convertToTitle = new TextBlock();
        convertToTitle.Classes.Add("h2");
        convertToTitle[!TextBlock.TextProperty] = new DynamicResourceExtension("home.composer.convert_to");
        layout.Children.Add(convertToTitle);

        var settingsScroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Padding = new Thickness(0, 0, 4, 0)
        };
        Grid.SetRow(settingsScroller, 1);

        var settings = new StackPanel { Spacing = 18 };
        // Disabling this panel while not idle also disables everything inside it, including the
        // change-destination button and the recipe editor, which have no IsEnabled binding of
        // their own.
        settings[!IsEnabledProperty] = new Binding("IsIdle");

        // Recipes are shown by their Label through BuildLabelItem, and the selection is bound to
        // SelectedRecipe.
        RecipePicker = new ComboBox
        {
            Name = "RecipePicker",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<HomeRecipe>((_, _) => BuildLabelItem())
        };
        nameScope.Register("RecipePicker", RecipePicker);
        RecipePicker[!ItemsControl.ItemsSourceProperty] = new Binding("Recipes");
        RecipePicker[!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedRecipe");
        // The picker has no attached visible label, so screen readers get its name from the same
        // resource as the "convert to" heading.
        RecipePicker[!AutomationProperties.NameProperty] = new DynamicResourceExtension("home.composer.convert_to");
        settings.Children.Add(RecipePicker);

        var separator = new Border { Height = 1 };
        separator[!Border.BackgroundProperty] = new DynamicResourceExtension("SubtleBorderBrush");
        settings.Children.Add(separator);

        var destination = new StackPanel { Spacing = 7 };
        var saveInLabel = new TextBlock();
        saveInLabel.Classes.Add("caption");
        saveInLabel[!TextBlock.TextProperty] = new DynamicResourceExtension("home.composer.save_in");
        destination.Children.Add(saveInLabel);

        // The path is trimmed with an ellipsis, and the tooltip shows it in full.
        var destinationText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        destinationText[!TextBlock.TextProperty] = new Binding("DestinationDisplay");
        destinationText[!ToolTip.TipProperty] = new Binding("DestinationDisplay");
        destination.Children.Add(destinationText);

        var changeDestination = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(6, 4)
        };
        changeDestination.Classes.Add("ghost");
        changeDestination[!ContentControl.ContentProperty] = new DynamicResourceExtension("home.composer.change");
        changeDestination.Click += OnChooseDestination;
        destination.Children.Add(changeDestination);
        settings.Children.Add(destination);

        var moreExpander = new Expander { HorizontalAlignment = HorizontalAlignment.Stretch };
        moreExpander[!HeaderedContentControl.HeaderProperty] = new DynamicResourceExtension("home.composer.more");

        var moreContent = new StackPanel { Spacing = 12 };
        var qualityRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var qualityLabel = new TextBlock();
        qualityLabel[!TextBlock.TextProperty] = new DynamicResourceExtension("presets.quality");
        qualityRow.Children.Add(qualityLabel);

        var qualityValue = new TextBlock();
        Grid.SetColumn(qualityValue, 1);
        // The format rounds to whole numbers. For example, a Quality of 72.6 displays as "73 %".
        qualityValue[!TextBlock.TextProperty] = new Binding("Quality") { StringFormat = "{0:0} %" };
        qualityRow.Children.Add(qualityValue);
        moreContent.Children.Add(qualityRow);

        // The slider and the label bind the same Quality value. The 1–100 range keeps the value
        // from reaching 0.
        var qualitySlider = new Slider
        {
            Minimum = 1,
            Maximum = 100
        };
        qualitySlider[!RangeBase.ValueProperty] = new Binding("Quality");
        moreContent.Children.Add(qualitySlider);

        // The button's text is a wrapping TextBlock, so a long label fits the 270-pixel column on
        // several lines.
        var editRecipe = new Button { HorizontalAlignment = HorizontalAlignment.Stretch };
        editRecipe.Click += OnEditRecipe;
        var editRecipeText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center
        };
        editRecipeText[!TextBlock.TextProperty] = new DynamicResourceExtension("home.composer.edit_recipe");
        editRecipe.Content = editRecipeText;
        moreContent.Children.Add(editRecipe);

        moreExpander.Content = moreContent;
        settings.Children.Add(moreExpander);

        settingsScroller.Content = settings;
        layout.Children.Add(settingsScroller);

        // The last row of the card. It is outside the settings panel, so the IsIdle binding there
        // does not disable these buttons.
        var actions = new StackPanel { Spacing = 12 };
        Grid.SetRow(actions, 2);

        var jobPanel = new StackPanel { Spacing = 8 };
        // These bindings go through ActiveJob, so the progress, status, error and open-folder
        // controls all follow whichever job the view model exposes.
        jobPanel[!IsVisibleProperty] = new Binding("HasActiveJob");

        var progress = new ProgressBar
        {
            Minimum = 0,
            Maximum = 100,
            Height = 5
        };
        // The bar runs 0–100, so Progress is shown as a percentage.
        progress[!RangeBase.ValueProperty] = new Binding("ActiveJob.Progress");
        jobPanel.Children.Add(progress);

        var jobStatus = new TextBlock { TextWrapping = TextWrapping.Wrap };
        jobStatus.Classes.Add("caption");
        jobStatus[!TextBlock.TextProperty] = new Binding("ActiveJob.StatusText");
        jobPanel.Children.Add(jobStatus);

        var detailsExpander = new Expander();
        detailsExpander[!HeaderedContentControl.HeaderProperty] = new DynamicResourceExtension("home.composer.details");
        // The error details appear only when the active job reports an error.
        detailsExpander[!IsVisibleProperty] = new Binding("ActiveJob.HasError");
        var errorText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        errorText.Classes.Add("caption");
        errorText.Classes.Add("danger");
        errorText[!TextBlock.TextProperty] = new Binding("ActiveJob.ErrorMessage");
        detailsExpander.Content = errorText;
        jobPanel.Children.Add(detailsExpander);

        var openFolder = new Button();
        openFolder[!ContentControl.ContentProperty] = new DynamicResourceExtension("home.open_folder");
        openFolder[!Button.CommandProperty] = new Binding("ActiveJob.OpenFolderCommand");
        openFolder[!IsVisibleProperty] = new Binding("ActiveJob.CanOpenFolder");
        jobPanel.Children.Add(openFolder);
        actions.Children.Add(jobPanel);

        // Its text comes from ConvertButtonText in the view model, not from a resource.
        ConvertSelectedFiles = new Button
        {
            Name = "ConvertSelectedFiles",
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        nameScope.Register("ConvertSelectedFiles", ConvertSelectedFiles);
        ConvertSelectedFiles.Classes.Add("accent");
        ConvertSelectedFiles[!ContentControl.ContentProperty] = new Binding("ConvertButtonText");
        ConvertSelectedFiles[!Button.CommandProperty] = new Binding("ConvertCommand");
        // The "!" negates the bound value, so Convert and Cancel take turns: exactly one is
        // visible, depending on IsConverting.
        ConvertSelectedFiles[!IsVisibleProperty] = new Binding("!IsConverting");
        actions.Children.Add(ConvertSelectedFiles);

        // Cancel has no IsEnabled binding, so it stays usable while a conversion runs.
        var cancelButton = new Button { HorizontalAlignment = HorizontalAlignment.Stretch };
        cancelButton[!ContentControl.ContentProperty] = new DynamicResourceExtension("common.cancel");
        cancelButton[!Button.CommandProperty] = new Binding("CancelCommand");
        cancelButton[!IsVisibleProperty] = new Binding("IsConverting");
        actions.Children.Add(cancelButton);

        // Enabled only when idle. OnOpenQuickMenu adds its own selection checks.
        var quickMenu = new Button { HorizontalAlignment = HorizontalAlignment.Stretch };
        quickMenu.Classes.Add("ghost");
        quickMenu[!ContentControl.ContentProperty] = new DynamicResourceExtension("home.composer.quick_menu");
        quickMenu.Click += OnOpenQuickMenu;
        quickMenu[!IsEnabledProperty] = new Binding("IsIdle");
        actions.Children.Add(quickMenu);

        layout.Children.Add(actions);
        card.Child = layout;
        return card;
    }

    /// <summary>
    /// Row 3 of the page grid. It holds the status line, an optional format-request button and the
    /// collapsible conversion history.
    /// </summary>
    private Control BuildRecentSection()
    {
        var recent = new StackPanel { Spacing = 8 };
        Grid.SetRow(recent, 3);

        var statusText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        statusText.Classes.Add("caption");
        statusText[!TextBlock.TextProperty] = new Binding("StatusMessage");
        recent.Children.Add(statusText);

        // Visible only when the view model reports HasFormatRequest.
        var requestFormat = new Button { Padding = new Thickness(10, 4, 10, 4) };
        requestFormat.Classes.Add("ghost");
        requestFormat[!ContentControl.ContentProperty] = new DynamicResourceExtension("home.request_format");
        requestFormat[!Button.CommandProperty] = new Binding("RequestFormatCommand");
        requestFormat[!IsVisibleProperty] = new Binding("HasFormatRequest");
        recent.Children.Add(requestFormat);

        var recentExpander = new Expander { HorizontalAlignment = HorizontalAlignment.Stretch };
        recentExpander[!HeaderedContentControl.HeaderProperty] = new DynamicResourceExtension("home.recent");

        // The history scrolls inside 180 pixels, so a long history does not push the page taller.
        var recentScroller = new ScrollViewer
        {
            MaxHeight = 180,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        var recentContent = new StackPanel { Spacing = 10 };

        // The clear button is docked Right before the title is added, so the title fills the
        // remaining width.
        var recentHeader = new DockPanel();
        var clearHistory = new Button();
        DockPanel.SetDock(clearHistory, Dock.Right);
        clearHistory.Classes.Add("ghost");
        clearHistory[!ContentControl.ContentProperty] = new DynamicResourceExtension("home.clear_history");
        clearHistory[!Button.CommandProperty] = new Binding("ClearHistoryCommand");
        recentHeader.Children.Add(clearHistory);

        var recentTitle = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        recentTitle.Classes.Add("h2");
        recentTitle[!TextBlock.TextProperty] = new DynamicResourceExtension("home.recent");
        recentHeader.Children.Add(recentTitle);
        recentContent.Children.Add(recentHeader);

        // Shown only when HasNoHistory is true.
        var emptyText = new TextBlock();
        emptyText.Classes.Add("muted");
        emptyText[!TextBlock.TextProperty] = new DynamicResourceExtension("home.recent_empty");
        emptyText[!IsVisibleProperty] = new Binding("HasNoHistory");
        recentContent.Children.Add(emptyText);

        // Item layout comes from FolderItemsPanel, and each HistoryItemViewModel becomes a
        // row built by HistoryRowBuilder.BuildHistoryRow.
        var historyList = new ItemsControl
        {
            ItemsPanel = FolderItemsPanel,
            ItemTemplate = new FuncDataTemplate<HistoryItemViewModel>((_, _) => HistoryRowBuilder.BuildHistoryRow())
        };
        historyList[!ItemsControl.ItemsSourceProperty] = new Binding("RecentHistory");
        recentContent.Children.Add(historyList);

        recentScroller.Content = recentContent;
        recentExpander.Content = recentScroller;
        recent.Children.Add(recentExpander);

        return recent;
    }

    /// <summary>
    /// A hard cast: a DataContext of another type throws InvalidCastException, and a null
    /// DataContext yields null despite the null-forgiving operator.
    /// </summary>
    private HomePageViewModel Vm => (HomePageViewModel)DataContext!;

    /// <summary>
    /// FuncDataTemplate&lt;object&gt; matches any item type, and each time the template is applied
    /// it builds a fresh folder row.
    /// </summary>
    private static readonly IDataTemplate FolderItemTemplate =
        new FuncDataTemplate<object>((_, _) => BuildFolderItem());

    private static readonly IDataTemplate LabelItemTemplate =
        new FuncDataTemplate<object>((_, _) => BuildLabelItem());

    /// <summary>
    /// FuncTemplate calls its factory on each use, so every list that shares this static template
    /// gets its own StackPanel.
    /// </summary>
    private static readonly ITemplate<Panel?> FolderItemsPanel =
        new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 8 });

    /// <summary>
    /// Inside an item template, the DataContext is the item itself. This binding climbs to the
    /// nearest UserControl ancestor and reads from its DataContext instead, which is this page's
    /// view model when no other UserControl sits in between. For example, "RemoveFolderCommand"
    /// becomes "DataContext.RemoveFolderCommand" on the page.
    /// </summary>
    private static Binding PageBinding(string path) => new Binding($"DataContext.{path}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    /// <summary>
    /// Builds one selected-file row, whose bindings resolve against a HomeSelectedFile. Its command
    /// and enabled state come from the page view model through PageBinding.
    /// </summary>
    private static Control BuildFolderItem()
    {
        var border = new Border
        {
            Padding = new Thickness(0, 12, 0, 12),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // GetResourceObservable keeps following the resource, so a theme change updates the
        // divider just as a DynamicResource would.
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("SubtleBorderBrush"));

        // Columns "44,*,36" give the 42-wide icon box and the 34-wide remove button fixed slots,
        // and the name and path share the rest.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("44,*,36"),
            ColumnSpacing = 10
        };
        border.Child = grid;

        var iconBox = new Border
        {
            Width = 42,
            Height = 48,
            CornerRadius = new CornerRadius(10)
        };
        iconBox.Bind(Border.BackgroundProperty, iconBox.GetResourceObservable("AccentFaintBrush"));
        var icon = new PathIcon { Width = 23, Height = 23 };
        // If the icon resource is missing, the row keeps an empty icon instead of failing.
        if (Application.Current?.TryFindResource("Icon.Folder", out var folderIcon) == true)
            icon.Data = folderIcon as Geometry;
        iconBox.Child = icon;
        grid.Children.Add(iconBox);

        var texts = new StackPanel
        {
            Spacing = 5,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(texts, 1);
        var name = new TextBlock
        {
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        // The name is trimmed with an ellipsis, so the tooltip repeats it in full.
        name.Bind(ToolTip.TipProperty, new Binding("Name"));
        texts.Children.Add(name);
        var caption = new TextBlock();
        caption.Classes.Add("caption");
        caption.Bind(TextBlock.TextProperty, new Binding("Path"));
        texts.Children.Add(caption);
        grid.Children.Add(texts);

        var remove = new Button
        {
            Width = 34,
            MinHeight = 34,
            Height = 34,
            Padding = new Thickness(6),
            Content = "×"
        };
        Grid.SetColumn(remove, 2);
        remove.Classes.Add("ghost");
        remove.Bind(Button.CommandProperty, PageBinding("RemoveFolderCommand"));
        // An empty Binding binds to the DataContext itself, so the remove command receives the
        // row's item as its parameter.
        remove.Bind(Button.CommandParameterProperty, new Binding());
        remove.Bind(InputElement.IsEnabledProperty, PageBinding("CanEditFolders"));
        // The button's only content is "×", so the accessible name comes from a resource.
        remove.Bind(AutomationProperties.NameProperty, remove.GetResourceObservable("home.composer.remove"));
        grid.Children.Add(remove);

        return border;
    }

    /// <summary>
    /// The recipe picker's item template, which shows only the item's Label, trimmed to one line.
    /// </summary>
    private static Control BuildLabelItem()
    {
        var text = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        text.Bind(TextBlock.TextProperty, new Binding("Label"));
        return text;
    }

    private partial class HistoryRowBuilder
    {
        /// <summary>
        /// Builds one history card, with bindings that resolve against the row's
        /// HistoryItemViewModel. In summaryRow, the open button is docked Right and the badge Left,
        /// and the details panel comes last so it fills the space between them.
        /// </summary>
        public static Control BuildHistoryRow()
        {
            var card = new Border { Padding = new Thickness(14, 10, 14, 10) };
            card.Classes.Add("card");

            var content = new StackPanel { Spacing = 8 };
            card.Child = content;

            var summaryRow = new DockPanel();
            content.Children.Add(summaryRow);

            var openFolderButton = new Button();
            summaryRow.Children.Add(openFolderButton);
            DockPanel.SetDock(openFolderButton, Dock.Right);
            openFolderButton.Bind(Button.CommandProperty, new Binding("OpenFolderCommand"));
            openFolderButton.Bind(Visual.IsVisibleProperty, new Binding("CanOpenFolder"));
            openFolderButton.Padding = new Thickness(10, 5, 10, 5);
            openFolderButton.Content = CreateIconLabel("Icon.Folder", "home.open_folder");

            var statusBadge = new Border
            {
                Width = 32,
                Height = 32,
                CornerRadius = new CornerRadius(999),
                Margin = new Thickness(0, 0, 12, 0)
            };
            summaryRow.Children.Add(statusBadge);
            DockPanel.SetDock(statusBadge, Dock.Left);
            statusBadge.Bind(Border.BackgroundProperty, statusBadge.GetResourceObservable("AccentSoftBrush"));

            // A plain Panel stacks both icons in the same spot, and their opposite HasFailures
            // bindings show exactly one of them.
            var statusIcons = new Panel();
            statusBadge.Child = statusIcons;

            // FindIcon returns null when the resource is missing, which leaves the icon empty.
            var successIcon = new PathIcon { Width = 15, Height = 15, Data = FindIcon("Icon.Check") };
            statusIcons.Children.Add(successIcon);
            successIcon.Bind(PathIcon.ForegroundProperty, successIcon.GetResourceObservable("AccentStrongBrush"));
            successIcon.Bind(Visual.IsVisibleProperty, new Binding("!HasFailures"));

            var failureIcon = new PathIcon { Width = 15, Height = 15, Data = FindIcon("Icon.Alert") };
            statusIcons.Children.Add(failureIcon);
            failureIcon.Bind(PathIcon.ForegroundProperty, failureIcon.GetResourceObservable("DangerBrush"));
            failureIcon.Bind(Visual.IsVisibleProperty, new Binding("HasFailures"));

            var details = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            summaryRow.Children.Add(details);

            var title = new TextBlock { FontWeight = FontWeight.SemiBold };
            details.Children.Add(title);
            title.Bind(TextBlock.TextProperty, new Binding("Title"));

            var meta = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            details.Children.Add(meta);

            var destination = new TextBlock();
            meta.Children.Add(destination);
            destination.Classes.Add("caption");
            destination.Bind(TextBlock.TextProperty, new Binding("DestinationPath"));
            destination.TextTrimming = TextTrimming.CharacterEllipsis;
            // The destination path is trimmed at 420 pixels, so a long path does not push the
            // completion time out of the row.
            destination.MaxWidth = 420;

            var separator = new TextBlock { Text = "·" };
            separator.Classes.Add("caption");
            meta.Children.Add(separator);

            var completedAt = new TextBlock();
            meta.Children.Add(completedAt);
            completedAt.Classes.Add("caption");
            completedAt.Bind(TextBlock.TextProperty, new Binding("CompletedText"));

            var failureRow = new DockPanel();
            content.Children.Add(failureRow);
            failureRow.Bind(Visual.IsVisibleProperty, new Binding("HasFailures"));
            // A left margin of 44 matches the 32-pixel badge plus its 12-pixel right margin, so
            // the failure row lines up with the title.
            failureRow.Margin = new Thickness(44, 0, 0, 0);

            var retryButton = new Button();
            failureRow.Children.Add(retryButton);
            DockPanel.SetDock(retryButton, Dock.Right);
            retryButton.Bind(Button.CommandProperty, new Binding("RetryCommand"));
            retryButton.Bind(Visual.IsVisibleProperty, new Binding("CanRetry"));
            retryButton.Padding = new Thickness(10, 5, 10, 5);
            retryButton.Content = CreateIconLabel("Icon.Refresh", "common.retry");

            var toggleFailuresButton = new Button();
            failureRow.Children.Add(toggleFailuresButton);
            toggleFailuresButton.Classes.Add("ghost");
            toggleFailuresButton.Bind(Button.CommandProperty, new Binding("ToggleFailuresCommand"));
            toggleFailuresButton.Padding = new Thickness(6, 4, 6, 4);
            toggleFailuresButton.HorizontalAlignment = HorizontalAlignment.Left;

            // A dock panel, not a stack, gives the summary the row's width, so a long one wraps.
            var toggleContent = new DockPanel { HorizontalSpacing = 6 };
            toggleFailuresButton.Content = toggleContent;

            var chevron = new PathIcon();
            toggleContent.Children.Add(chevron);
            DockPanel.SetDock(chevron, Dock.Left);
            chevron.Classes.Add("chevron");
            // The "open" class follows IsFailuresExpanded, which turns on the 90-degree chevron
            // style defined in AddPageStyles.
            chevron.BindClass("open", new Binding("IsFailuresExpanded"), null!);
            chevron.Width = 12;
            chevron.Height = 12;
            chevron.Data = FindIcon("Icon.ChevronRight");

            var failureSummary = new TextBlock();
            toggleContent.Children.Add(failureSummary);
            failureSummary.Classes.Add("caption");
            failureSummary.Classes.Add("danger");
            failureSummary.Bind(TextBlock.TextProperty, new Binding("FailureSummary"));
            failureSummary.TextWrapping = TextWrapping.Wrap;

            var failureList = new ItemsControl();
            content.Children.Add(failureList);
            failureList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Failures"));
            failureList.Bind(Visual.IsVisibleProperty, new Binding("IsFailuresExpanded"));
            // A left margin of 50 is the 44 used above plus the toggle button's 6-pixel left
            // padding, so the list starts under the chevron.
            failureList.Margin = new Thickness(50, 0, 0, 2);
            // The factory runs per list, so every history card gets its own panel.
            failureList.ItemsPanel = new FuncTemplate<Panel?>(() => BuildFailureListPanel());
            failureList.ItemTemplate = new FuncDataTemplate<FailureItem>((_, _) => BuildFailureRow());

            return card;
        }

        /// <summary>
        /// The label text tracks the resource under textKey, so it updates if that resource
        /// changes. The icon is looked up once and stays empty when the key is missing.
        /// </summary>
        private static StackPanel CreateIconLabel(string iconKey, string textKey)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };

            var icon = new PathIcon { Width = 13, Height = 13, Data = FindIcon(iconKey) };
            panel.Children.Add(icon);

            var label = new TextBlock();
            panel.Children.Add(label);
            label.Bind(TextBlock.TextProperty, label.GetResourceObservable(textKey));

            return panel;
        }

        /// <summary>
        /// Returns null when there is no running application, the key is not found, or the resource
        /// is not a Geometry.
        /// </summary>
        private static Geometry? FindIcon(string key) =>
            Application.Current is { } app && app.TryFindResource(key, out var value) ? value as Geometry : null;

        /// <summary>The failure list's panel.</summary>
        private static Panel BuildFailureListPanel() => new StackPanel { Spacing = 4 };

        /// <summary>A failed file's row: its name and what went wrong.</summary>
        private static Control BuildFailureRow()
        {
            // The two bound values are joined with a colon. For example, a Name of "a.png" and a
            // Message of "Unsupported" give "a.png: Unsupported".
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
            text.Classes.Add("caption");
            text.Bind(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "{0}: {1}",
                Bindings = { new Binding("Name"), new Binding("Message") }
            });
            return text;
        }
    }
}
