using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.App.Services;
using Pelritor.Core.Localization;
using Pelritor.Engines.Infrastructure;

namespace Pelritor.App.ViewModels;

/// <summary>
/// The engine setup window: the recommended tools in one step, or a choice of tools, then each
/// tool's progress with cancel and retry. Downloads go on when the window closes.
/// </summary>
public sealed partial class EngineSetupViewModel : ObservableObject, IDisposable
{
    private readonly EngineDownloadService _downloads;
    private readonly ILocalizer _loc;

    public EngineSetupViewModel(EngineDownloadService downloads, ILocalizer loc)
    {
        _downloads = downloads;
        _loc = loc;
        var recommended = EngineRecommendationPolicy.Pending(Packages);
        foreach (var package in Packages)
        {
            // The recommended tools start ticked, and only ticked tools show their progress.
            package.IsEnabled = recommended.Contains(package);
            package.PropertyChanged += OnPackageChanged;
        }
    }

    public event EventHandler? CloseRequested;

    public IReadOnlyList<EnginePackageState> Packages => _downloads.Packages;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NeedsChoice), nameof(CanInstallRecommended))]
    private bool _choicesExpanded;

    /// <summary>Set by the first install started here; from then on the window shows the chosen tools' progress.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdle), nameof(NeedsChoice), nameof(CanInstallRecommended), nameof(SecondaryActionText))]
    private bool _isInstalling;

    public bool IsIdle => !IsInstalling;

    public bool NeedsChoice => IsIdle && ChoicesExpanded;

    public bool CanInstallRecommended =>
        IsIdle && !ChoicesExpanded && !_downloads.IsBusy && EngineRecommendationPolicy.Pending(Packages).Count > 0;

    public string RecommendedDownloadSummary
    {
        get
        {
            var pending = EngineRecommendationPolicy.Pending(Packages);
            return pending.Count == 0
                ? _loc["setup.recommended_ready"]
                : _loc.Format("setup.recommended_summary", string.Join(" · ", pending.Select(package => package.Display)),
                    EnginePackageState.FormatBytes(pending.Sum(package => EngineDownloads.DownloadSize(package.Package))),
                    EnginePackageState.FormatBytes(pending.Sum(package => package.Package.InstalledSize)));
        }
    }

    /// <summary>How many tools are ticked and what they download.</summary>
    public string SelectionText
    {
        get
        {
            var chosen = Chosen();
            return chosen.Count == 0
                ? _loc["setup.nothing_selected"]
                : _loc.Format("setup.selection", chosen.Count,
                    EnginePackageState.FormatBytes(chosen.Sum(package => EngineDownloads.DownloadSize(package.Package))));
        }
    }

    public string SecondaryActionText =>
        IsIdle ? _loc["setup.later"] : _downloads.IsBusy ? _loc["setup.background"] : _loc["setup.done"];

    [RelayCommand]
    private void SecondaryAction() => CloseRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private Task InstallRecommended()
    {
        var recommended = EngineRecommendationPolicy.Pending(Packages);
        foreach (var package in Packages)
            package.IsEnabled = recommended.Contains(package);
        return InstallSelected();
    }

    /// <summary>Installs the ticked tools one after another; the first failure stops the rest, which stay to retry.</summary>
    [RelayCommand]
    private async Task InstallSelected()
    {
        var chosen = Chosen();
        if (chosen.Count == 0) return;
        IsInstalling = true;
        foreach (var package in chosen)
            package.Status = EnginePackageStatus.Queued;
        foreach (var package in chosen)
        {
            // Cancelled while it waited.
            if (package.Status != EnginePackageStatus.Queued) continue;
            await _downloads.InstallAsync(package);
            if (package.Status == EnginePackageStatus.Failed)
            {
                foreach (var rest in chosen.Where(rest => rest.Status == EnginePackageStatus.Queued))
                    _downloads.Cancel(rest);
                break;
            }
        }
    }

    [RelayCommand]
    private void CancelInstall(EnginePackageState package) => _downloads.Cancel(package);

    [RelayCommand]
    private Task RetryInstall(EnginePackageState package) => _downloads.InstallAsync(package);

    private List<EnginePackageState> Chosen() =>
        Packages.Where(package => package.IsEnabled && package.IsMutable).ToList();

    private void OnPackageChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(SelectionText));
        OnPropertyChanged(nameof(RecommendedDownloadSummary));
        OnPropertyChanged(nameof(CanInstallRecommended));
        OnPropertyChanged(nameof(SecondaryActionText));
    }

    /// <summary>The packages outlive the window, so their handlers are removed with it.</summary>
    public void Dispose()
    {
        foreach (var package in Packages)
            package.PropertyChanged -= OnPackageChanged;
    }
}
