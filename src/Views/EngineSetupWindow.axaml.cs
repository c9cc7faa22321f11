/*
 * Window code-behind that disposes a disposable data context when closed, and closes itself when
 * an EngineSetupViewModel data context raises CloseRequested.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Pelritor.App.Views;

public partial class EngineSetupWindow : Window
{
    public EngineSetupWindow()
    {
        InitializeComponent();
        Services.Motion.Track(this);
        Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
        // The subscription is made here because the view model is usually assigned after
        // construction.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is ViewModels.EngineSetupViewModel vm)
                vm.CloseRequested += (_, _) => Close();
        };
    }
}
