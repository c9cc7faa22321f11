/*
 * Holds one package's changing state (status, error, progress, selection) and derives every flag
 * and page text from those values together with the package and its installed version. Each stored
 * value is written through Set, which raises a single change notification for all properties. The
 * texts come from localizer keys built from the package id.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Pelritor.Core.Localization;
using Pelritor.Engines.Infrastructure;

namespace Pelritor.App.Services;

/// <summary>One tool package as the pages show it: its status, progress, error and sizes.</summary>
public sealed class EnginePackageState(EnginePackage package, ILocalizer loc) : ObservableObject
{
    private EnginePackage _package = package;
    private EnginePackageStatus _status;
    private string? _error;
    private double _progress;
    private bool _isEnabled;

    /// <summary>Replaced when the package server's index is read.</summary>
    public EnginePackage Package
    {
        get => _package;
        set => Set(ref _package, value);
    }

    public EnginePackageStatus Status
    {
        get => _status;
        set => Set(ref _status, value);
    }

    public string? Error
    {
        get => _error;
        set => Set(ref _error, value);
    }

    /// <summary>Percent of the download received, 0 to 100.</summary>
    public double Progress
    {
        get => _progress;
        set => Set(ref _progress, value);
    }

    /// <summary>Chosen for installing in the setup window.</summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => Set(ref _isEnabled, value);
    }

    /// <summary>The version marked in the downloaded copy, null when none is there.</summary>
    public string? InstalledVersion { get; internal set; }

    /// <summary>
    /// The three in-progress states; CanInstall, HasProgress and IsMutable all depend on this flag.
    /// </summary>
    public bool IsBusy => Status is EnginePackageStatus.Queued or EnginePackageStatus.Downloading or EnginePackageStatus.Unpacking;

    public bool IsInstalled => Status is EnginePackageStatus.Installed or EnginePackageStatus.OwnCopy;

    public bool IsDownloaded => Status == EnginePackageStatus.Installed;

    public bool IsOwnCopy => Status == EnginePackageStatus.OwnCopy;

    /// <summary>True for an installed package too, which then installs again.</summary>
    public bool CanInstall => EngineDownloads.CanDownload(Package) && !IsBusy;

    /// <summary>
    /// Only a downloaded copy can update, never the user's own copy. A package with no version is
    /// never offered an update. A missing InstalledVersion against version "1.2" does count as an
    /// update.
    /// </summary>
    public bool CanUpdate => IsDownloaded && Package.Version is not null && InstalledVersion != Package.Version;

    public bool HasProgress => IsBusy;

    /// <summary>
    /// Downloadable, not busy, and in neither Installed nor OwnCopy.
    /// </summary>
    public bool IsMutable => CanInstall && !IsInstalled;

    public bool HasErrorDetails => Status == EnginePackageStatus.Failed && !string.IsNullOrEmpty(Error);

    public string? ErrorDetails => Error;

    public string Display => loc[$"engines.package.{Package.Id}.name"];

    public string BenefitName => loc[$"engines.package.{Package.Id}.benefit"];

    public string Description => loc[$"engines.package.{Package.Id}.description"];

    public string Providers => loc[$"engines.package.{Package.Id}.providers"];

    /// <summary>
    /// Packages that cannot be downloaded get this notice instead of a size summary, whose text is
    /// then empty.
    /// </summary>
    public string? Notice => EngineDownloads.CanDownload(Package) ? null : loc["engines.package.manual_notice"];

    public string Summary => EngineDownloads.CanDownload(Package)
        ? loc.Format("engines.package.size", FormatBytes(EngineDownloads.DownloadSize(Package)), FormatBytes(Package.InstalledSize))
        : "";

    public string DetailsTitle => loc.Format("engines.package.details_title", Display);

    public string DetailsText => loc.Format("engines.package.details",
        Path.Combine(EngineEnvironment.DownloadRoot, Package.Id), Package.Version ?? "—");

    public string StatusText => Status switch
    {
        EnginePackageStatus.Queued => loc["engines.state.queued"],
        EnginePackageStatus.Downloading => loc.Format("engines.state.downloading", Progress),
        EnginePackageStatus.Unpacking => loc["engines.state.unpacking"],
        EnginePackageStatus.Installed when CanUpdate => loc["engines.state.update"],
        EnginePackageStatus.Installed => loc["engines.state.installed"],
        EnginePackageStatus.Failed => loc["engines.state.failed"],
        EnginePackageStatus.OwnCopy => loc["engines.state.own_copy"],
        _ => loc["engines.state.not_installed"]
    };

    /// <summary>
    /// Divides by 1024 until the size is under 1024 or GB is reached. For example, 1536 gives "1.5
    /// KB", 500 gives "500 B" with no decimals, and 5 TB stops at "5120 GB".
    /// </summary>
    public static string FormatBytes(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB"];
        double size = bytes;
        var unit = 0;
        for (; size >= 1024 && unit < units.Length - 1; unit++)
            size /= 1024;
        return string.Format(CultureInfo.CurrentCulture, unit == 0 ? "{0:0} {1}" : "{0:0.#} {1}", size, units[unit]);
    }

    /// <summary>Every text and flag follows from the few stored values, so a change to one refreshes them all.</summary>
    private void Set<T>(ref T field, T value)
    {
        // An equal value returns here and raises no notification.
        if (EqualityComparer<T>.Default.Equals(field, value)) return;
        field = value;
        // An empty property name tells bindings that every property may have changed.
        OnPropertyChanged(string.Empty);
    }
}
