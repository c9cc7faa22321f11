using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity; // for RoutedEventArgs
using Avalonia.Layout;
using Avalonia.Media;
using Pelritor.App.Services.Navigation;
using Pelritor.App.ViewModels.Pages;
using CommunityToolkit.Mvvm.Messaging;
using Pelritor.App.Messages;

namespace Pelritor.App.Views.Pages;

public partial class HomePage : UserControl
{
    /// <summary>
    /// Throws if DataContext is null or not a HomePageViewModel.
    /// </summary>
    private HomePageViewModel Vm => (HomePageViewModel)DataContext!;

    private static readonly IDataTemplate FolderItemTemplate =
        new FuncDataTemplate<object>((_, _) => BuildFolderItem());

    private static readonly IDataTemplate LabelItemTemplate =
        new FuncDataTemplate<object>((_, _) => BuildLabelItem());

    private static readonly ITemplate<Panel?> FolderItemsPanel =
        new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 8 });

    /// <summary>
    /// Row controls take the folder item as DataContext, so page-level members are reached through
    /// the enclosing UserControl's DataContext instead.
    /// </summary>
    private static Binding PageBinding(string path) => new Binding($"DataContext.{path}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    private static Control BuildFolderItem()
    {
        var border = new Border
        {
            Padding = new Thickness(0, 12, 0, 12),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // A resource observable keeps the brush in step with theme changes.
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("SubtleBorderBrush"));

        // 44 fits the 42-wide icon box and 36 fits the 34-wide button.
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
        // If the icon resource is missing, the icon stays without geometry and the row still
        // renders.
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
        // The name is trimmed with an ellipsis, so the tooltip shows it in full.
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
        // An empty binding passes the row's own item, so the command learns which folder to
        // remove.
        remove.Bind(Button.CommandParameterProperty, new Binding());
        // The button is disabled whenever the page's CanEditFolders is false.
        remove.Bind(InputElement.IsEnabledProperty, PageBinding("CanEditFolders"));
        // The visible content is only "×", so screen readers get the localized name from this
        // resource.
        remove.Bind(AutomationProperties.NameProperty, remove.GetResourceObservable("home.composer.remove"));
        grid.Children.Add(remove);

        return border;
    }

    private static Control BuildLabelItem()
    {
        var text = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        text.Bind(TextBlock.TextProperty, new Binding("Label"));
        return text;
    }
}
