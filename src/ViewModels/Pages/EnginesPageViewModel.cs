/*
 * Backs the engines page: it lists the catalog's converters in priority order, exposes the
 * downloadable packages both as they are and wrapped as add-on items, and runs a batch install of
 * the recommended pending packages. Every package change, and the end of a batch, goes through
 * RefreshRecommendations so the plan text, readiness flag and install command are re-raised
 * together. Order, LibreOffice choices and own-copy paths are written to the store and saved at
 * once. Dispose detaches the handlers the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.App.Services;
using Pelritor.Core.Conversion;
using Pelritor.Core.Localization;
using Pelritor.Core.Models;
using Pelritor.Core.Settings;
using Pelritor.Engines.Infrastructure;

namespace Pelritor.App.ViewModels.Pages;

public sealed partial class EnginesPageViewModel : ObservableObject, IDisposable
{
    private readonly UserDataStore _store;
    private readonly ConverterCatalog _catalog;
    private readonly ILocalizer _loc;
    private readonly EngineDownloadService _downloads;
    private readonly Func<EnginePackageState, Task> _installPackage;
    private readonly Action<EnginePackageState> _cancelPackage;
    /// <summary>
    /// The package the batch is installing right now, so CancelRecommended can cancel it and the
    /// catch blocks can mark it; null outside a batch.
    /// </summary>
    private EnginePackageState? _activeRecommended;
    /// <summary>
    /// Set by CancelRecommended; checked before each package and used as the filter that separates
    /// a requested cancel from a failure.
    /// </summary>
    private bool _batchCancelRequested;

    [ObservableProperty] private bool _libreOfficeForSlides;
    [ObservableProperty] private bool _libreOfficeForHwp;
    [ObservableProperty] private bool _libreOfficeForDocuments;
    [ObservableProperty] private bool _libreOfficeForSheets;
    /// <summary>
    /// Exposed so the ordering surfaces, which tell the person that Pelritor chose the order on their
    /// behalf, can learn whether that is still true.
    /// </summary>
    public SettingsExperienceService Experience { get; }

    /// <summary>
    /// Wires install and cancel to the download service; the internal constructor takes them as
    /// delegates so they can be replaced.
    /// </summary>
    public EnginesPageViewModel(
        UserDataStore store,
        ConverterCatalog catalog,
        ILocalizer loc,
        EngineDownloadService downloads,
        SettingsExperienceService? experience = null)
        : this(store, catalog, loc, downloads, experience, downloads.InstallAsync, downloads.Cancel)
    {
    }

    /// <summary>
    /// Snapshot taken when a batch starts; while it runs, DisplayPlan shows this instead of the
    /// live pending list, so names and sizes stay put as each package finishes.
    /// </summary>
    private IReadOnlyList<EnginePackageState> _recommendedPlan = [];

    internal EnginesPageViewModel(
        UserDataStore store,
        ConverterCatalog catalog,
        ILocalizer loc,
        EngineDownloadService downloads,
        SettingsExperienceService? experience,
        Func<EnginePackageState, Task> installPackage,
        Action<EnginePackageState> cancelPackage)
    {
        _store = store;
        _catalog = catalog;
        _loc = loc;
        _downloads = downloads;
        _installPackage = installPackage;
        _cancelPackage = cancelPackage;
        // Without a given service, one is built on the same store.
        Experience = experience ?? new SettingsExperienceService(store);
        // Built once with ToList so the same item instances are later disposed.
        Addons = Packages.Select(package => new EngineAddonViewModel(package, loc, Experience)).ToList();
        foreach (var package in Packages)
        {
            package.PropertyChanged += OnPackageChanged;
        }

        // Assigning the backing fields skips the generated change handlers, so loading does not
        // save the settings straight back.
        _libreOfficeForSlides = store.Settings.LibreOfficeForSlides;
        _libreOfficeForHwp = store.Settings.LibreOfficeForHwp;
        _libreOfficeForDocuments = store.Settings.LibreOfficeForDocuments;
        _libreOfficeForSheets = store.Settings.LibreOfficeForSheets;
        _catalog.Changed += OnCatalogChanged;
        Reload();
    }

    public ObservableCollection<EngineItemViewModel> Engines { get; } = [];
    public IReadOnlyList<EnginePackageState> Packages => _downloads.Packages;

    public IReadOnlyList<EngineAddonViewModel> Addons { get; }

    public IReadOnlyList<EnginePackageState> RecommendedPackages =>
        EngineRecommendationPolicy.Pending(Packages);

    private IReadOnlyList<EnginePackageState> DisplayPlan =>
        IsInstallingRecommended ? _recommendedPlan : RecommendedPackages;

    public string RecommendedNames =>
        string.Join(" · ", DisplayPlan.Select(package => package.BenefitName));

    /// <summary>
    /// An empty plan gives an empty string instead of formatted zero sizes; otherwise download
    /// sizes and installed sizes are each summed over the plan, e.g. two packages of 10 MB and 30
    /// MB give 40 MB.
    /// </summary>
    public string RecommendedSizes => DisplayPlan.Count == 0
        ? ""
        : _loc.Format("addons.recommended_size",
            EnginePackageState.FormatBytes(DisplayPlan.Sum(package =>
                EngineDownloads.DownloadSize(package.Package))),
            EnginePackageState.FormatBytes(DisplayPlan.Sum(package => package.Package.InstalledSize)));

    public bool HasRecommendedPlan => DisplayPlan.Count > 0;

    /// <summary>
    /// Tells the person that managed setup has finished even when every applicable tool was
    /// already installed before the page opened.
    /// </summary>
    public bool RecommendationsReady =>
        !IsInstallingRecommended && !_downloads.IsBusy && RecommendedPackages.Count == 0;

    [RelayCommand]
    private Task Install(EnginePackageState package) => _installPackage(package);

    [RelayCommand]
    private void Cancel(EnginePackageState package) => _cancelPackage(package);

    /// <summary>
    /// Blocks a second batch, and a batch while the download service is busy with anything else.
    /// </summary>
    private bool CanInstallRecommendations() =>
        !IsInstallingRecommended && !_downloads.IsBusy && RecommendedPackages.Count > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RecommendedNames), nameof(RecommendedSizes),
        nameof(HasRecommendedPlan), nameof(RecommendationsReady))]
    [NotifyCanExecuteChangedFor(nameof(InstallRecommendedCommand), nameof(CancelRecommendedCommand))]
    private bool _isInstallingRecommended;
    [ObservableProperty] private string? _batchError;

    [RelayCommand(CanExecute = nameof(CanInstallRecommendations))]
    private async Task InstallRecommended()
    {
        // Repeats the CanExecute check inside the body so a call that arrives while it is false
        // does nothing.
        if (!CanInstallRecommendations())
        {
            return;
        }

        // Copied so later changes to the pending list cannot alter the list being iterated.
        _recommendedPlan = [.. RecommendedPackages];
        _batchCancelRequested = false;
        BatchError = null;
        // Raises the plan properties and both commands' CanExecute through the attributes on the
        // field.
        IsInstallingRecommended = true;
        try
        {
            foreach (var package in _recommendedPlan)
            {
                if (_batchCancelRequested)
                {
                    break;
                }

                // Skips a package that is no longer pending, for example one installed through the
                // single Install command meanwhile.
                if (EngineRecommendationPolicy.Pending([package]).Count == 0)
                {
                    continue;
                }

                _activeRecommended = package;
                await _installPackage(package);
                // A failure reported through the status rather than an exception stops the batch;
                // later packages are left untouched and finally still runs.
                if (package.Status == EnginePackageStatus.Failed)
                {
                    BatchError = _loc["addons.batch_failed"];
                    return;
                }
            }
        }
        catch (OperationCanceledException) when (_batchCancelRequested)
        {
            // A package left busy by the cancel is reset so it shows as not installed rather than
            // stuck.
            if (_activeRecommended is { IsBusy: true })
            {
                _activeRecommended.Status = EnginePackageStatus.NotInstalled;
            }
        }
        catch (Exception exception)
        {
            // Marks the in-flight package as failed with the innermost exception's message.
            if (_activeRecommended is { } failed)
            {
                failed.Error = exception.GetBaseException().Message;
                failed.Status = EnginePackageStatus.Failed;
            }
            BatchError = _loc["addons.batch_failed"];
        }
        finally
        {
            // Ending the batch switches DisplayPlan back to the live list, so the refresh below is
            // needed for the text to change.
            _activeRecommended = null;
            IsInstallingRecommended = false;
            RefreshRecommendations();
        }
    }

    private bool CanCancelRecommendations() =>
        IsInstallingRecommended && !_batchCancelRequested;

    [RelayCommand(CanExecute = nameof(CanCancelRecommendations))]
    private void CancelRecommended()
    {
        _batchCancelRequested = true;
        if (_activeRecommended is { } active)
        {
            // Cancels only the running package; the flag alone stops the loop before the next one.
            _cancelPackage(active);
        }
        // IsInstallingRecommended has not changed yet, so the cancel command has to be told its
        // state changed to disable itself now.
        CancelRecommendedCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Any property change on any package refreshes the whole recommendation block.
    /// </summary>
    private void OnPackageChanged(object? sender, PropertyChangedEventArgs e) => RefreshRecommendations();

    private void RefreshRecommendations()
    {
        OnPropertyChanged(nameof(RecommendedPackages));
        OnPropertyChanged(nameof(RecommendedNames));
        OnPropertyChanged(nameof(RecommendedSizes));
        OnPropertyChanged(nameof(HasRecommendedPlan));
        OnPropertyChanged(nameof(RecommendationsReady));
        InstallRecommendedCommand.NotifyCanExecuteChanged();
    }

    /// <remarks>
    /// Exposed so the page can ask before this runs. Deleting a downloaded engine is easy to
    /// regret, and asking costs nothing.
    /// </remarks>
    public bool Remove(EnginePackageState package) => _downloads.Uninstall(package);

    public bool UseOwnCopy(EnginePackageState package, string path)
    {
        // A path is accepted only when a folder with the engine's programs is found there;
        // otherwise nothing is saved.
        if (EngineEnvironment.FolderWithPrograms(package.Package.Id, path) is null)
        {
            return false;
        }

        // Keyed by package id, so a second call replaces the earlier path.
        _store.Settings.EngineOwnCopies[package.Package.Id] = path;
        _store.SaveSettings();
        Recheck();
        return true;
    }

    public void StopUsingOwnCopy(EnginePackageState package)
    {
        // Saves and rechecks only when an entry was actually removed.
        if (_store.Settings.EngineOwnCopies.Remove(package.Package.Id))
        {
            _store.SaveSettings();
            Recheck();
        }
    }

    /// <summary>
    /// Reload is posted to the UI thread because it rebuilds Engines, which the view observes.
    /// </summary>
    private void OnCatalogChanged(object? sender, EventArgs e) =>
        Dispatcher.UIThread.Post(Reload);

    public void Dispose()
    {
        _catalog.Changed -= OnCatalogChanged;
        foreach (var package in Packages)
        {
            package.PropertyChanged -= OnPackageChanged;
        }

        foreach (var addon in Addons)
        {
            addon.Dispose();
        }
    }

    private void Reload()
    {
        Engines.Clear();
        // The "unhwp" converter is left out of the list, and so also out of the order SavePriority
        // writes.
        foreach (var converter in _catalog.Ordered.Where(converter => converter.Id is not "unhwp"))
        {
            Engines.Add(new EngineItemViewModel(converter, _catalog.StatusOf(converter), _loc));
        }
    }

    [RelayCommand] private void MoveUp(EngineItemViewModel? item) => Move(item, -1);
    [RelayCommand] private void MoveDown(EngineItemViewModel? item) => Move(item, +1);

    [RelayCommand]
    private void Recheck()
    {
        // Remembered system copies are cleared first so the status and catalog refreshes that
        // follow look again.
        EngineEnvironment.ForgetSystemCopies();
        _downloads.RefreshStatus();
        _catalog.Refresh();
    }

    private void Move(EngineItemViewModel? item, int delta)
    {
        // Moving the first item up gives index -1 and is rejected, so nothing is saved; a null
        // item has index -1 and is rejected in MoveTo.
        if (MoveTo(item!, Engines.IndexOf(item!) + delta))
        {
            SavePriority();
        }
    }

    /// <summary>
    /// Exposed so the page can drive it while an item is being dragged.
    /// </summary>
    /// <remarks>
    /// It touches nothing but the collection, so the ordering can be tested without disk.
    /// </remarks>
    public bool MoveTo(EngineItemViewModel item, int index)
    {
        var from = Engines.IndexOf(item);
        // Rejects a missing item, a target outside the list and a move onto its own place, so
        // callers save only on a real move.
        if (from < 0 || index < 0 || index >= Engines.Count || index == from)
        {
            return false;
        }

        Engines.Move(from, index);
        return true;
    }

    public void SavePriority()
    {
        // Stores the whole current order of converter ids, replacing the previous priority.
        _store.Settings.EnginePriority = [.. Engines.Select(e => e.Converter.Id)];
        _store.SaveSettings();
    }

    /// <summary>
    /// Each generated change hook writes its flag to the settings and saves immediately.
    /// </summary>
    partial void OnLibreOfficeForSlidesChanged(bool value)
    {
        _store.Settings.LibreOfficeForSlides = value;
        _store.SaveSettings();
    }

    partial void OnLibreOfficeForHwpChanged(bool value)
    {
        _store.Settings.LibreOfficeForHwp = value;
        _store.SaveSettings();
    }

    partial void OnLibreOfficeForDocumentsChanged(bool value)
    {
        _store.Settings.LibreOfficeForDocuments = value;
        _store.SaveSettings();
    }

    partial void OnLibreOfficeForSheetsChanged(bool value)
    {
        _store.Settings.LibreOfficeForSheets = value;
        _store.SaveSettings();
    }
}
