/*
 * Shows recent jobs from the journal and lets failed, cancelled or interrupted jobs be recovered.
 * StoredJobItemViewModel derives each row's status, file counts, output folder and recovery
 * options from the stored job and from which of its pending sources still exist. JobsPageViewModel
 * reads the jobs on a worker thread, rebuilds the list, and gives every row its Recover and
 * OpenFolder callbacks. A set of job ids whose recovery was sent in this session survives
 * refreshes, so rebuilt rows keep their sent state; Recover adds an id before starting and removes
 * it only when nothing was dispatched.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.App.Services;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Persistence;

namespace Pelritor.App.ViewModels.Pages;

public sealed partial class StoredJobItemViewModel : ObservableObject
{
    private readonly ILocalizer _loc;
    private readonly Action<StoredJobItemViewModel> _recover;
    private readonly Action<StoredJobItemViewModel> _openFolder;
    private readonly bool _aggregate;
    private readonly string? _error;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Status), nameof(CanRecover), nameof(ShowsRecoveryAction), nameof(RecoveryNote), nameof(HasRecoveryNote))]
    [NotifyCanExecuteChangedFor(nameof(RecoverCommand))]
    private bool _recoverySent;

    public StoredJobItemViewModel(
        StoredJob job, ILocalizer loc, bool recoverySent,
        Action<StoredJobItemViewModel> recover, Action<StoredJobItemViewModel> openFolder)
    {
        Job = job;
        _loc = loc;
        _recover = recover;
        _openFolder = openFolder;
        // Counts as sent when this session sent it or when the journal already records a recovery
        // job.
        _recoverySent = recoverySent || job.RecoveryJobId != null;
        _aggregate = job.Preset.CombinesSources;
        // Existence is checked once here, so later changes on disk only show after a refresh.
        ExistingPendingSources = job.PendingSources.Where(ConversionService.Exists)
            .Distinct(FileSystemPaths.Comparer).ToList();
        // The first output whose folder still exists, or null when none does.
        OutputFolder = job.Outputs.Select(FolderFor).FirstOrDefault(folder => folder != null);
        // Up to three failed files are listed; with none, the job's stored error summary is used.
        var failures = job.Files.Where(file => file.State == "failed").Take(3).ToList();
        _error = failures.Count == 0
            ? job.ErrorSummary
            : JobViewModel.FailureLines(failures, loc);
    }

    public StoredJob Job { get; }
    public string Name => Job.PresetName;

    /// <summary>
    /// Unrecognised states use the jobs.state.unknown key instead of building a key that may not
    /// exist.
    /// </summary>
    public string Status => RecoverySent
        ? _loc["jobs.recovery_sent"]
        : _loc["jobs.state." + (KnownState(Job.State) ? Job.State : "unknown")];

    public string Updated => _loc.Format("jobs.updated", Job.UpdatedAt.ToLocalTime().ToString("g"));

    public string Summary => FilesSummary(Job, _loc);

    /// <summary>How many files the job had, how many are done and how many are left.</summary>
    public static string FilesSummary(StoredJob job, ILocalizer loc) => loc.Format("jobs.files_summary", job.SourceFiles.Count,
        job.Files.Count(file => file.State is "done" or "skipped"), job.PendingSources.Count);

    /// <summary>
    /// With five sources this gives "a.png, b.png, c.png…".
    /// </summary>
    public string SourcePreview => string.Join(", ", Job.SourceFiles.Take(3).Select(Path.GetFileName)) +
                                   (Job.SourceFiles.Count > 3 ? "…" : "");

    public string? Error => _error;
    public bool HasError => !string.IsNullOrWhiteSpace(Error);
    public IReadOnlyList<string> ExistingPendingSources { get; }
    public string? OutputFolder { get; }
    public bool CanOpenFolder => OutputFolder != null;

    /// <summary>
    /// A combining job with three distinct sources is partial when any file is done or skipped, or
    /// when only two of the pending sources still exist.
    /// </summary>
    public bool PartialAggregate => _aggregate &&
        (Job.Files.Any(file => file.State is "done" or "skipped") ||
         ExistingPendingSources.Count < Job.SourceFiles.Distinct(FileSystemPaths.Comparer).Count());

    /// <summary>
    /// Unlike ShowsRecoveryAction, this also rules out partial combining jobs, so such a row shows
    /// the action disabled with the aggregate hint as its note.
    /// </summary>
    public bool CanRecover => RecoverableState(Job.State) && ExistingPendingSources.Count > 0 &&
        !RecoverySent && !PartialAggregate;

    public bool ShowsRecoveryAction => RecoverableState(Job.State) &&
        ExistingPendingSources.Count > 0 && !RecoverySent;

    public string RecoveryLabel => _loc[Job.State == "interrupted" ? "jobs.recover" : "jobs.retry"];

    /// <summary>
    /// At most one note is chosen, in this order: partial combining job, no sources left, then how
    /// many pending sources are missing, for example three pending with one existing gives 2.
    /// </summary>
    public string? RecoveryNote => RecoverySent
        ? null
        : !RecoverableState(Job.State)
            ? null
            : PartialAggregate
                ? _loc["jobs.aggregate_recovery_hint"]
                : ExistingPendingSources.Count == 0
                    ? _loc["jobs.no_sources"]
                    : Job.PendingSources.Count > ExistingPendingSources.Count
                        ? _loc.Format("jobs.missing_sources", Job.PendingSources.Count - ExistingPendingSources.Count)
                        : null;

    public bool HasRecoveryNote => RecoveryNote != null;

    public static bool RecoverableState(string state) =>
        state is "interrupted" or "failed" or "cancelled";

    private static bool KnownState(string state) =>
        state is "queued" or "running" or "completed" or "failed" or "cancelled" or "interrupted";

    private static string? FolderFor(string output)
    {
        try
        {
            // An output may be a folder or a file; for a file, its parent folder is used. A
            // malformed path raises ArgumentException and gives null.
            var folder = Directory.Exists(output) ? output : Path.GetDirectoryName(output);
            return folder != null && Directory.Exists(folder) ? folder : null;
        }
        catch (ArgumentException) { return null; }
    }

    [RelayCommand(CanExecute = nameof(CanRecover))]
    private void Recover() => _recover(this);

    [RelayCommand(CanExecute = nameof(CanOpenFolder))]
    private void OpenFolder() => _openFolder(this);
}

public sealed partial class JobsPageViewModel : ObservableObject, IFitsWindowHeight
{
    private readonly IJobJournal _journal;
    private readonly ConversionService _conversions;
    private readonly ILocalizer _loc;
    private readonly IPlatformServices _platform;
    /// <summary>
    /// Ids of recoveries sent in this session; RefreshAsync reads it so that rebuilt rows stay
    /// marked as sent.
    /// </summary>
    private readonly HashSet<string> _recoverySent = new(StringComparer.Ordinal);

    public JobsPageViewModel(IJobJournal journal, ConversionService conversions,
        ILocalizer loc, IPlatformServices platform)
    {
        _journal = journal;
        _conversions = conversions;
        _loc = loc;
        _platform = platform;
        // Starts loading at once; the task is exposed so callers can await the first load.
        InitialLoad = RefreshAsync();
    }

    public Task InitialLoad { get; }
    public ObservableCollection<StoredJobItemViewModel> Jobs { get; } = [];
    public bool HasJobs => Jobs.Count > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty), nameof(CanRefresh))]
    [NotifyCanExecuteChangedFor(nameof(RefreshCommand))]
    private bool _isLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError), nameof(IsEmpty))]
    private string? _errorMessage;

    public bool IsEmpty => !IsLoading && Jobs.Count == 0 && ErrorMessage == null;
    public bool CanRefresh => !IsLoading;
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private async Task RefreshAsync()
    {
        // Also guards the constructor's direct call, which bypasses the command's CanExecute.
        if (IsLoading) return;
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var stored = await Task.Run(() => _journal.ReadRecent(200));
            Jobs.Clear();
            foreach (var job in stored)
                Jobs.Add(new StoredJobItemViewModel(job, _loc, _recoverySent.Contains(job.Id), Recover, OpenFolder));
            OnPropertyChanged(nameof(HasJobs));
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // Any failure except running out of memory becomes the page's error message; the list
            // keeps whatever it held before.
            ErrorMessage = _loc.Format("jobs.load_failed", ex.Message);
        }
        finally { IsLoading = false; }
    }

    private void Recover(StoredJobItemViewModel item)
    {
        // Add returns false for an id already sent, which stops a second recovery of the same job.
        if (!item.CanRecover || !_recoverySent.Add(item.Job.Id)) return;
        item.RecoverySent = true;
        ErrorMessage = null;
        var dispatched = false;
        try
        {
            // A job whose recovery was already recorded in the journal is not started again, and
            // stays marked as sent.
            if (_conversions.Recover(item.Job, out var refusal) is { } job)
            {
                dispatched = true;
                // The job has already started at this point, so a failed journal mark only reports
                // an error and still counts as dispatched.
                if (!_journal.TryMarkRecoveryStarted(item.Job.Id, job.Job.Id))
                    ErrorMessage = _loc.Format("jobs.recovery_record_failed", "");
            }
            else if (refusal is null) return;
            else
                ErrorMessage = _loc[refusal];
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // When dispatched is true, the exception came from marking the journal after the job
            // had started.
            ErrorMessage = _loc.Format(dispatched ? "jobs.recovery_record_failed" : "jobs.action_failed", ex.Message);
        }
        // Only attempts that started no job reach this point, either refused or failed before
        // Start; they release the id and enable Retry again. A null job with no refusal returns
        // earlier and keeps the row marked as sent.
        if (dispatched) return;
        _recoverySent.Remove(item.Job.Id);
        item.RecoverySent = false;
    }

    private void OpenFolder(StoredJobItemViewModel item)
    {
        var folder = item.OutputFolder;
        // Checked again because the folder may have been removed since the row was built.
        if (folder == null || !Directory.Exists(folder)) return;
        try { _platform.RevealInFileManager(folder); }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            ErrorMessage = _loc.Format("jobs.open_failed", ex.Message);
        }
    }
}
