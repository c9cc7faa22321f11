using Pelritor.Core.Localization;
using Pelritor.Core.Presets;
using Pelritor.Persistence;

namespace Pelritor.Core.Conversion;

public enum JobState
{
    Queued,
    Running,
    Completed,
    Failed,
    Cancelled
}

/// <summary>
/// Sources converted after one preset, in the background. Its state changes on the queue's
/// thread and each change raises <see cref="Changed"/>.
/// </summary>
public sealed class ConversionJob(IReadOnlyList<string> sources, Preset preset)
{
    private readonly CancellationTokenSource _cancellation = new();
    private readonly TaskCompletionSource _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public string Id { get; } = Guid.NewGuid().ToString("N");
    public IReadOnlyList<string> Sources { get; } = sources;
    public Preset Preset { get; } = preset;
    public JobState State { get; private set; }

    /// <summary>The outputs to make: one, or one a source.</summary>
    public int Total { get; private set; }

    public int Finished { get; private set; }

    /// <summary>The source being converted now.</summary>
    public string? Current { get; private set; }

    public IReadOnlyList<StoredJobFile> Files { get; private set; } = [];

    public double Progress => Total == 0 ? 0 : 100d * Finished / Total;
    public CancellationToken CancellationToken => _cancellation.Token;

    /// <summary>Ends when the job has ended, in whatever state.</summary>
    public Task Completion => _completion.Task;

    public event EventHandler? Changed;

    /// <summary>Stops the job; what is not done yet stays pending.</summary>
    public void Cancel() => _cancellation.Cancel();

    internal void Begin(int total) => Update(() =>
    {
        State = JobState.Running;
        Total = total;
    });

    internal void Converting(string source) => Update(() => Current = source);

    internal void Record(IEnumerable<StoredJobFile> files) => Update(() =>
    {
        Files = [.. Files, .. files];
        Finished++;
    });

    internal void End()
    {
        Update(() =>
        {
            Current = null;
            State = _cancellation.IsCancellationRequested ? JobState.Cancelled
                : Files.Any(file => file.State == "failed") ? JobState.Failed
                : JobState.Completed;
        });
    }

    /// <summary>Ends <see cref="Completion"/>, once the job's end is in the journal.</summary>
    internal void Complete() => _completion.TrySetResult();

    /// <summary>The journal's record of the job as it stands.</summary>
    internal StoredJob ToStored(ILocalizer loc) => new()
    {
        Id = Id,
        PresetName = loc.DisplayName(Preset),
        Preset = Preset,
        State = State.ToString().ToLowerInvariant(),
        UpdatedAt = DateTimeOffset.Now,
        SourceFiles = Sources,
        PendingSources = Sources.Where(source => !Files.Any(file =>
            file.SourcePath == source && file.State is "done" or "skipped")).ToList(),
        Outputs = Files.Select(file => file.OutputPath).OfType<string>().Distinct().ToList(),
        Files = Files,
        ErrorSummary = Files.Count(file => file.State == "failed") is > 0 and var failed
            ? loc.Format("jobs.failed_summary", failed, Sources.Count)
            : null
    };

    private void Update(Action change)
    {
        change();
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
