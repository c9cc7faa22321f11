using Avalonia.Controls;

namespace Pelritor.App.Views.Pages;

/// <summary>The about page, bound to <see cref="ViewModels.Pages.AboutPageViewModel"/>.</summary>
public partial class AboutPage : UserControl
{
    public AboutPage()
    {
        InitializeComponent();
    }
}
