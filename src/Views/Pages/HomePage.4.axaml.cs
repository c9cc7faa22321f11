using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Pelritor.App.ViewModels;

namespace Pelritor.App.Views.Pages;

public partial class HomePage : UserControl
{
    public HomePage()
    {
        InitializeComponent();
    }

    private partial class XamlClosure_12
    {
        public static object Build_4(IServiceProvider serviceProvider)
        {
            var card = new Border { Padding = new Thickness(14, 10, 14, 10) };
            card.Classes.Add("card");

            var content = new StackPanel { Spacing = 8 };
            card.Child = content;

            var summaryRow = new DockPanel();
            content.Children.Add(summaryRow);

            var openFolderButton = new Button();
            // Docked children must be added before details; DockPanel stretches only its last
            // child across the remaining width.
            summaryRow.Children.Add(openFolderButton);
            DockPanel.SetDock(openFolderButton, Dock.Right);
            openFolderButton.Bind(Button.CommandProperty, new Binding("OpenFolderCommand"));
            openFolderButton.Bind(Visual.IsVisibleProperty, new Binding("CanOpenFolder"));
            openFolderButton.Padding = new Thickness(10, 5, 10, 5);
            openFolderButton.Content = CreateIconLabel("Icon.Folder", "home.open_folder");

            // A corner radius of 999 is larger than half the 32 size, which makes the badge a
            // circle.
            var statusBadge = new Border
            {
                Width = 32,
                Height = 32,
                CornerRadius = new CornerRadius(999),
                Margin = new Thickness(0, 0, 12, 0)
            };
            summaryRow.Children.Add(statusBadge);
            DockPanel.SetDock(statusBadge, Dock.Left);
            // A resource observable is used rather than a one-time lookup, so the brush follows
            // theme or resource changes.
            statusBadge.Bind(Border.BackgroundProperty, statusBadge.GetResourceObservable("AccentSoftBrush"));

            // Both icons share one cell; they bind to HasFailures and its negation, so exactly one
            // of them is visible.
            var statusIcons = new Panel();
            statusBadge.Child = statusIcons;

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
            // Trimming with MaxWidth cuts long paths off with an ellipsis, so the separator and
            // completion time stay in view.
            destination.TextTrimming = TextTrimming.CharacterEllipsis;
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
            // 44 is the badge's 32 width plus its 12 right margin, so the failure row lines up
            // with the title text instead of the badge.
            failureRow.Margin = new Thickness(44, 0, 0, 0);

            var retryButton = new Button();
            // The retry button is added first, so the toggle button, added last, takes the
            // leftover space, and its Left alignment keeps it from stretching.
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

            var toggleContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            toggleFailuresButton.Content = toggleContent;

            var chevron = new PathIcon();
            toggleContent.Children.Add(chevron);
            chevron.Classes.Add("chevron");
            // The "open" class is on the chevron only while IsFailuresExpanded is true.
            chevron.BindClass("open", new Binding("IsFailuresExpanded"), null!);
            chevron.Width = 12;
            chevron.Height = 12;
            chevron.Data = FindIcon("Icon.ChevronRight");

            var failureSummary = new TextBlock();
            toggleContent.Children.Add(failureSummary);
            failureSummary.Classes.Add("caption");
            failureSummary.Classes.Add("danger");
            failureSummary.Bind(TextBlock.TextProperty, new Binding("FailureSummary"));

            var failureList = new ItemsControl();
            content.Children.Add(failureList);
            failureList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Failures"));
            failureList.Bind(Visual.IsVisibleProperty, new Binding("IsFailuresExpanded"));
            // 50 is the 44 row indent plus the toggle button's 6 left padding, so failure items
            // line up under the chevron.
            failureList.Margin = new Thickness(50, 0, 0, 2);
            failureList.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Build_5(serviceProvider));
            failureList.ItemTemplate = new FuncDataTemplate<FailureItem>((_, _) => (Control)Build_6(serviceProvider));

            return card;
        }

        private static StackPanel CreateIconLabel(string iconKey, string textKey)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };

            var icon = new PathIcon { Width = 13, Height = 13, Data = FindIcon(iconKey) };
            panel.Children.Add(icon);

            var label = new TextBlock();
            panel.Children.Add(label);
            // The label takes its text from resources, so it changes when the resource under
            // textKey changes.
            label.Bind(TextBlock.TextProperty, label.GetResourceObservable(textKey));

            return panel;
        }

        /// <summary>
        /// This returns null when there is no application, the key is missing or the value is not a
        /// Geometry, and the icon then draws nothing. The lookup happens once, so later resource
        /// changes do not reach it.
        /// </summary>
        private static Geometry? FindIcon(string key) =>
            Application.Current is { } app && app.TryFindResource(key, out var value) ? value as Geometry : null;
    }
}
