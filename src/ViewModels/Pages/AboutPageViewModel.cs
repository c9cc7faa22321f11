/*
 * The update flow runs in two steps that share state. Check asks the configured update server for
 * an authenticated update, compares it with this build's version and, when it is newer, fills in
 * the notes, level and summary and keeps the update in _update. Download then fetches that same
 * update into the data directory's "updates" folder, reports progress, starts the installer
 * through the shell and quits the program. The commands are enabled from IsChecking, Step and
 * HasUpdate, so Download needs a successful Check first, and Check is only enabled when a trust
 * anchor is present.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Pelritor.App.Services;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Core.Settings;

namespace Pelritor.App.ViewModels.Pages;

/// <summary>
/// The about page: the program's version, the sponsor links and the update check, which
/// downloads a verified installer and starts it, or else offers the download page.
/// </summary>
public sealed partial class AboutPageViewModel : ObservableObject
{
    private readonly UserDataStore _store;
    private readonly ILocalizer _loc;
    private readonly IPlatformServices _platform;
    private readonly ILogger<AboutPageViewModel> _log;
    /// <summary>
    /// Null when the build has no update key. CanCheck is then false, and no update can be stored,
    /// so Check and Download can use it with the null-forgiving operator.
    /// </summary>
    private readonly UpdateTrust? _trust;
    private readonly IUpdatePublisherVerifier _publisher;
    private readonly Action _quit;
    /// <summary>
    /// Only set by a check that found a newer version, and cleared at the start of every check.
    /// Download reads it, and CanDownload requires HasUpdate, which is set together with it.
    /// </summary>
    private AuthenticatedUpdate? _update;
    /// <summary>
    /// The token source of the running download, kept so CancelDownload can reach it; null while
    /// nothing downloads.
    /// </summary>
    private CancellationTokenSource? _download;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CheckCommand), nameof(DownloadCommand))]
    private bool _isChecking;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDownloading))]
    [NotifyCanExecuteChangedFor(nameof(CheckCommand), nameof(DownloadCommand))]
    private UpdateStep _step;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DownloadCommand))]
    private bool _hasUpdate;

    [ObservableProperty] private string? _availableText;
    [ObservableProperty] private string? _levelText;
    [ObservableProperty] private IReadOnlyList<string> _summary = [];
    [ObservableProperty] private int _progress;
    [ObservableProperty] private string? _statusMessage;

    /// <summary>Production wiring: the trust anchor the build carries and Windows' publisher check.</summary>
    public AboutPageViewModel(UserDataStore store, ILocalizer loc, IPlatformServices platform, ILogger<AboutPageViewModel> log)
        : this(store, loc, platform, log, UpdateTrust.FromAssembly(typeof(App).Assembly), new WindowsUpdatePublisher(), App.Quit)
    {
    }

    /// <summary>
    /// The public constructor passes the build's trust anchor, the Windows verifier and App.Quit;
    /// this one takes any of them.
    /// </summary>
    internal AboutPageViewModel(UserDataStore store, ILocalizer loc, IPlatformServices platform, ILogger<AboutPageViewModel> log,
        UpdateTrust? trust, IUpdatePublisherVerifier publisher, Action quit)
    {
        _store = store;
        _loc = loc;
        _platform = platform;
        _log = log;
        _trust = trust;
        _publisher = publisher;
        _quit = quit;
        SponsorLinks = Services.SponsorLinks.For(loc.Language);
    }

    public static string Version { get; } = typeof(App).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    public string VersionText => _loc.Format("about.version", Version);

    public IReadOnlyList<SponsorLink> SponsorLinks { get; }

    /// <summary>A build without an update key cannot tell a real update from a forged one.</summary>
    public bool CanVerifyUpdates => _trust is not null;

    public bool IsDownloading => Step == UpdateStep.Downloading;

    private bool CanCheck => CanVerifyUpdates && !IsChecking && !IsDownloading;

    private bool CanDownload => HasUpdate && !IsChecking && !IsDownloading;

    [RelayCommand]
    private void OpenSponsor(SponsorLink link) => _platform.OpenUrl(new Uri(link.Url));

    [RelayCommand]
    private void OpenDownloadPage() => _platform.OpenUrl(new Uri(SignedUpdateManifest.DownloadPageUrl));

    [RelayCommand(CanExecute = nameof(CanCheck))]
    private async Task Check()
    {
        IsChecking = true;
        // Cleared before the request, so a check that fails or finds nothing leaves no earlier
        // update offered. Step goes back to Idle, which also ends an earlier Cancelled or
        // ManualOnly state.
        HasUpdate = false;
        _update = null;
        Step = UpdateStep.Idle;
        StatusMessage = _loc["about.checking"];
        try
        {
            using var http = UpdateService.CreateHttpClient(_store.Settings.UpdateServer);
            var update = await new AuthenticatedUpdateClient(http, _trust!, _publisher).CheckAsync(Version, CancellationToken.None);
            if (!update.IsNewer)
            {
                StatusMessage = _loc.Format("about.up_to_date", Version);
                return;
            }
            // Builds the notes between the running and the new version from the single entry the
            // update carries. Highest picks the most important level, and its lowercase name
            // selects the "about.level." string.
            var notes = ReleaseNotes.Between([(update.Version, update.NotesBody)], Version, update.Version);
            AvailableText = _loc.Format("about.available", update.Version);
            LevelText = _loc["about.level." + ReleaseNotes.Highest(notes).ToString().ToLowerInvariant()];
            // Keeps only the summaries written in the interface language; a note without one adds
            // nothing.
            Summary = notes.SelectMany(note => note.Summaries.GetValueOrDefault(_loc.Language) ?? []).ToList();
            _update = update;
            HasUpdate = true;
            StatusMessage = null;
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidDataException or JsonException or OperationCanceledException)
        {
            _log.LogWarning(ex, "The update check failed");
            StatusMessage = _loc.Format("about.check_failed", ex.Message);
        }
        finally
        {
            IsChecking = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanDownload))]
    private async Task Download()
    {
        // The source is disposed when the method ends. The finally block clears _download before
        // that happens, so CancelDownload never reaches a disposed source.
        using var cancel = _download = new CancellationTokenSource();
        Step = UpdateStep.Downloading;
        Progress = 0;
        StatusMessage = null;
        try
        {
            using var http = UpdateService.CreateHttpClient(_store.Settings.UpdateServer);
            var installer = await new AuthenticatedUpdateClient(http, _trust!, _publisher).DownloadAsync(
                _update!, Path.Combine(UserDataStore.DataDirectory, "updates"), new Progress<int>(percent => Progress = percent), cancel.Token);
            Step = UpdateStep.Installing;
            StatusMessage = _loc["about.installing"];
            // Shell execution opens the installer file as the system would. The process handle is
            // disposed at once, because the program does not wait for it.
            Process.Start(new ProcessStartInfo(installer) { UseShellExecute = true })?.Dispose();
            _quit();
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            Step = UpdateStep.Cancelled;
            StatusMessage = _loc["about.download_cancelled"];
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidDataException or OperationCanceledException
            or IOException or UnauthorizedAccessException or Win32Exception)
        {
            // The publisher check refuses every installer off Windows, where it cannot run.
            _log.LogWarning(ex, "The update cannot be installed by the program");
            // Opens the download page, so the update can still be fetched by hand.
            Step = UpdateStep.ManualOnly;
            StatusMessage = _loc.Format("about.manual_only", ex.Message);
            OpenDownloadPage();
        }
        finally
        {
            _download = null;
        }
    }

    [RelayCommand]
    private void CancelDownload() => _download?.Cancel();
}
