/*
 * Code-behind for a page control that exposes a bindable ShowHeading flag and plays the
 * PreviewDonut opening animation when loaded.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Pelritor.App.ViewModels.Pages;

namespace Pelritor.App.Views.Pages;

public partial class ThemePage : UserControl
{
    /// <summary>
    /// Styled property with a default of true, so the heading shows unless XAML or a style turns it
    /// off.
    /// </summary>
    public static readonly Avalonia.StyledProperty<bool> ShowHeadingProperty =
        Avalonia.AvaloniaProperty.Register<ThemePage, bool>(nameof(ShowHeading), true);

    public bool ShowHeading
    {
        get => GetValue(ShowHeadingProperty);
        set => SetValue(ShowHeadingProperty, value);
    }

    public ThemePage()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Loaded fires on each attach to the visual tree, so the animation replays every time the
        // page is shown again.
        PreviewDonut.PlayOpenAnimation();
    }
}
