using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Pelritor.App.Services;
using Pelritor.Core.Localization;
using Pelritor.Engines.Infrastructure;

namespace Pelritor.App.ViewModels.Pages;

/// <summary>
/// One optional tool, modelled as what the person sees: a benefit, a status and the action that fits.
/// </summary>
public sealed class EngineAddonViewModel : ObservableObject, IDisposable
{
    private readonly ILocalizer _loc;

    /// <summary>
    /// Exposed so the page can open the manual archive picker that matches this tool, keeping the
    /// archive rules with the service instead of duplicating them in the view.
    /// </summary>
    public EnginePackageState State { get; }

    /// <summary>
    /// Exposed so the item can explain managed installation without a second button.
    /// </summary>
    public SettingsExperienceService Experience { get; }

    public EngineAddonViewModel(
        EnginePackageState state,
        ILocalizer loc,
        SettingsExperienceService experience)
    {
        State = state;
        _loc = loc;
        Experience = experience;
        State.PropertyChanged += OnStateChanged;
        Experience.PropertyChanged += OnExperienceChanged;
    }

    /// <summary>
    /// Failure outranks every other state, so a failed tool never shows as ready or manual; the
    /// manual note comes before the ready check but only applies while nothing is installed.
    /// </summary>
    public string StatusText => State.Status switch
    {
        EnginePackageStatus.Failed => _loc["addons.failed"],
        _ when NeedsManualInstallation => _loc["addons.manual_status"],
        _ when State.IsInstalled => _loc["addons.ready"],
        _ => State.StatusText,
    };

    /// <summary>
    /// Keeps a failure styled and present on the tool that failed while the main list never
    /// changes category or disappears for an error.
    /// </summary>
    public bool HasError => State.Status == EnginePackageStatus.Failed;

    /// <summary>
    /// The same fixed message for every failure; the detailed reason is kept on the package state,
    /// not shown here.
    /// </summary>
    public string ErrorText => _loc["addons.install_failed"];

    /// <summary>
    /// Shows sizes only for engines that Pelritor downloads itself and that still need a download
    /// or an update.
    /// </summary>
    public bool ShowsSizes => EngineDownloads.CanDownload(State.Package)
        && (!State.IsInstalled || State.CanUpdate);

    /// <summary>
    /// Keeps optional engines that Pelritor cannot download automatically visible as setup options.
    /// </summary>
    public bool NeedsManualInstallation =>
        !EngineDownloads.CanDownload(State.Package) && !State.IsInstalled;

    /// <summary>
    /// Installed tools offer the install action again only in advanced mode, where it serves as a
    /// reinstall or update.
    /// </summary>
    public bool ShowInstall => State.CanInstall && (!State.IsInstalled || Experience.IsAdvanced);

    /// <summary>
    /// Any change on the package can alter status, sizes or the manual note, so an empty name asks
    /// bindings to refresh every property.
    /// </summary>
    private void OnStateChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        => OnPropertyChanged(string.Empty);

    private void OnExperienceChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // A null or empty name means all properties changed, so it is treated like a change to the
        // advanced setting.
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(Pelritor.App.Services.SettingsExperienceService.IsAdvanced))
        {
            OnPropertyChanged(nameof(ShowInstall));
        }
    }

    /// <summary>
    /// The shared state and experience service outlive this item, so the handlers must be removed
    /// or they keep it alive.
    /// </summary>
    public void Dispose()
    {
        State.PropertyChanged -= OnStateChanged;
        Experience.PropertyChanged -= OnExperienceChanged;
    }
}
