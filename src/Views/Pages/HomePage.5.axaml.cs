namespace Pelritor.App.Views.Pages;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Pelritor.App.Launcher;
using Pelritor.App.ViewModels;
using Pelritor.Core.Logging;
using Pelritor.Platform.Abstractions.Network;

public partial class HomePage : UserControl
{
    public HomePage()
    {
        InitializeComponent();
        // Runs after InitializeComponent, so the controls loaded from the XAML already exist.
        AttachGestures();
    }

}
