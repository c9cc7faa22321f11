using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.Core.Conversion;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Persistence;

namespace Pelritor.App.ViewModels;

/// <summary>
/// A conversion job as a page shows it. The job changes on the queue's thread; this view takes
/// each change on the thread that made it, the UI thread in the program.
/// </summary>
public sealed partial class JobViewModel : ObservableObject
{
    private readonly ILocalizer _loc;
    private readonly IPlatformServices _platform;
    private readonly SynchronizationContext? _context = SynchronizationContext.Current;

    [ObservableProperty] private double _progress;
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private bool _hasError;
    [ObservableProperty] private string? _errorMessage;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OpenFolderCommand))]
    private bool _canOpenFolder;

    public JobViewModel(ConversionJob job, ILocalizer loc, IPlatformServices platform)
    {
        Job = job;
        _loc = loc;
        _platform = platform;
        job.Changed += (_, _) =>
        {
            if (_context is null) Update();
            else _context.Post(_ => Update(), null);
        };
        Update();
    }

    public ConversionJob Job { get; }

    /// <summary>The folder of the first output, once there is one.</summary>
    public string? OutputFolder => Job.Files.Select(file => file.OutputPath).OfType<string>()
        .Select(Path.GetDirectoryName).FirstOrDefault();

    public void Cancel() => Job.Cancel();

    /// <summary>One line a failed file: its name and its error, as the pages of jobs show them.</summary>
    public static string FailureLines(IEnumerable<StoredJobFile> failed, ILocalizer loc) =>
        string.Join(Environment.NewLine, failed.Select(file =>
            Path.GetFileName(file.SourcePath) + ": " + FailureText(file, loc)));

    [RelayCommand(CanExecute = nameof(CanOpenFolder))]
    private void OpenFolder()
    {
        if (OutputFolder is { } folder)
            _platform.RevealInFileManager(folder);
    }

    /// <summary>What went wrong with a file: the detail the converter gave, else the text of its error.</summary>
    public static string FailureText(StoredJobFile file, ILocalizer loc) => file.ErrorDetail ?? loc[file.ErrorKey ?? "errors.conversion_failed"];

    private void Update()
    {
        var failed = Job.Files.Where(file => file.State == "failed").ToList();
        Progress = Job.Progress;
        StatusText = Job.State switch
        {
            JobState.Queued => _loc["jobs.status.queued"],
            JobState.Running => _loc.Format("jobs.status.converting",
                Path.GetFileName(Job.Current?.TrimEnd(Path.DirectorySeparatorChar)) ?? "", Job.Finished + 1, Job.Total),
            JobState.Completed => _loc.Format("jobs.status.completed", Job.Files.Count(file => file.State == "done")),
            JobState.Failed => _loc.Format("jobs.failed_summary", failed.Count, Job.Sources.Count),
            _ => _loc["jobs.status.cancelled"]
        };
        HasError = failed.Count > 0;
        ErrorMessage = HasError ? FailureLines(failed, _loc) : null;
        CanOpenFolder = OutputFolder is not null;
    }
}
