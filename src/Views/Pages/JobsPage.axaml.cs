using Avalonia.Controls;
using Pelritor.App.Services;
using Pelritor.App.ViewModels.Pages;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Persistence;

namespace Pelritor.App.Views.Pages;

/// <summary>The jobs of the journal, newest first, each with its recovery and its output folder.</summary>
public partial class JobsPage : UserControl
{
    public JobsPage()
    {
        InitializeComponent();
        DataContext = new JobsPageViewModel(AppHost.Get<IJobJournal>(), AppHost.Get<ConversionService>(),
            AppHost.Get<ILocalizer>(), AppHost.Get<IPlatformServices>());
    }
}
