using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.App.Services;
using Pelritor.App.ViewModels.Pages;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Persistence;

namespace Pelritor.App.ViewModels;

/// <summary>A file that failed in a recent conversion, with what went wrong.</summary>
public sealed record FailureItem(string Name, string Message);

/// <summary>A finished conversion in the home page's recent list, read from the job's journal entry.</summary>
public sealed partial class HistoryItemViewModel : ObservableObject
{
    private readonly StoredJob _job;
    private readonly IPlatformServices _platform;
    private readonly ConversionService _conversions;
    private readonly ILocalizer _loc;
    private readonly IJobJournal _journal;

    [ObservableProperty] private bool _isFailuresExpanded;
    [ObservableProperty] private string _failureSummary;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RetryCommand))]
    private bool _canRetry;

    public HistoryItemViewModel(StoredJob job, ILocalizer loc, IPlatformServices platform, ConversionService conversions,
        IJobJournal journal)
    {
        _job = job;
        _platform = platform;
        _conversions = conversions;
        _loc = loc;
        _journal = journal;
        var failed = job.Files.Where(file => file.State == "failed").ToList();
        Title = loc.Format("home.history_title", job.PresetName, job.SourceFiles.Count);
        OutputFolder = job.Outputs.Select(Path.GetDirectoryName).FirstOrDefault(Directory.Exists);
        DestinationPath = OutputFolder ?? job.Preset.Output.Folder ?? Path.GetDirectoryName(job.SourceFiles.FirstOrDefault()) ?? "";
        CompletedText = job.UpdatedAt.LocalDateTime.ToString("g");
        Failures = failed.Select(file => new FailureItem(Path.GetFileName(file.SourcePath), JobViewModel.FailureText(file, loc))).ToList();
        // A cancelled or interrupted job left files that did not fail; it says so as the jobs page does.
        var left = job.State is "cancelled" or "interrupted" && job.PendingSources.Count > failed.Count;
        _failureSummary = left ? $"{loc["jobs.state." + job.State]} · {StoredJobItemViewModel.FilesSummary(job, loc)}" : job.ErrorSummary ?? "";
        HasFailures = Failures.Count > 0 || left;
        // A job retried already, from this page or the jobs page, is not offered again.
        _canRetry = job.PendingSources.Count > 0 && job.RecoveryJobId is null;
    }

    public string Id => _job.Id;
    public string Title { get; }
    public string DestinationPath { get; }
    public string CompletedText { get; }
    public IReadOnlyList<FailureItem> Failures { get; }
    public bool HasFailures { get; }
    public string? OutputFolder { get; }
    public bool CanOpenFolder => OutputFolder is not null;

    [RelayCommand(CanExecute = nameof(CanOpenFolder))]
    private void OpenFolder() => _platform.RevealInFileManager(OutputFolder!);

    /// <summary>
    /// Converts the failed and the left files again with the job's recipe, under the jobs page's
    /// rules, and records the retry on the job; its outcome becomes a new entry. When it is refused,
    /// the entry says why.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRetry))]
    private void Retry()
    {
        CanRetry = false;
        if (_conversions.Recover(_job, out var refusal) is { } retry)
            _journal.TryMarkRecoveryStarted(_job.Id, retry.Job.Id);
        else if (refusal is not null)
            FailureSummary = _loc[refusal];
    }

    [RelayCommand]
    private void ToggleFailures() => IsFailuresExpanded = !IsFailuresExpanded;
}
