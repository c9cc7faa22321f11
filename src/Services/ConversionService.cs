using Pelritor.App.ViewModels;
using Pelritor.Core.Conversion;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;
using Pelritor.Persistence;

namespace Pelritor.App.Services;

/// <summary>Starts conversions: each becomes a job on the queue and a view of it for the page that asked.</summary>
public sealed class ConversionService(JobQueue queue, ILocalizer loc, IPlatformServices platform, UserDataStore store,
    IJobJournal journal)
{
    /// <summary>
    /// Converts the sources after a copy of the preset, into the destination folder when one is
    /// given; the copy keeps the folder, so a retry of the job writes to the same place.
    /// </summary>
    public JobViewModel Start(IReadOnlyList<string> sources, Preset preset, string? destination = null)
    {
        var kept = preset.Clone();
        if (destination is not null)
            kept.Output.Folder = destination;
        var job = new ConversionJob(sources, kept);
        var view = new JobViewModel(job, loc, platform);
        queue.Enqueue(job);
        return view;
    }

    /// <summary>
    /// Starts the preset, or for a group each of its presets in the group's order: the queue runs
    /// them one after another. A member that is no longer stored is left out.
    /// </summary>
    public IReadOnlyList<JobViewModel> StartAll(IReadOnlyList<string> sources, Preset preset, string? destination = null) =>
        preset.IsGroup
            ? preset.SubPresetIds.Select(store.FindPreset).OfType<Preset>().Select(member => Start(sources, member, destination)).ToList()
            : [Start(sources, preset, destination)];

    /// <summary>Runs the preset again on the sources that still exist; null when none does.</summary>
    public JobViewModel? Retry(IReadOnlyList<string> sources, Preset preset)
    {
        var existing = sources.Where(Exists).ToList();
        return existing.Count == 0 ? null : Start(existing, preset);
    }

    /// <summary>
    /// Retries a stored job's left files, for the jobs page and the home page alike; the caller
    /// links the job to the retry. Nothing starts, with the text key of why in refusal, when none of
    /// the files is left, or when the recipe merges its sources and one of them is gone, since that
    /// would make an incomplete file; nor, with no key, when the journal holds a retry of it already.
    /// </summary>
    public JobViewModel? Recover(StoredJob stored, out string? refusal)
    {
        refusal = null;
        if (journal.ReadRecent(200).FirstOrDefault(saved => saved.Id == stored.Id)?.RecoveryJobId is not null) return null;
        // Re-checked at click time because files may have been deleted since the job was shown.
        var sources = stored.PendingSources.Where(Exists).Distinct(FileSystemPaths.Comparer).ToList();
        var preset = stored.Preset;
        // A retry has no user to ask, so conflicts fall back to renaming.
        if (preset.Output.Conflict == ConflictPolicy.Ask) preset.Output.Conflict = ConflictPolicy.Rename;
        // Same partial-merge rule as the jobs page's PartialAggregate, applied to the fresh source list.
        refusal = preset.CombinesSources && sources.Count < stored.SourceFiles.Distinct(FileSystemPaths.Comparer).Count()
            ? "jobs.aggregate_recovery_hint"
            : sources.Count == 0 ? "jobs.no_sources" : null;
        return refusal is null ? Retry(sources, preset) : null;
    }

    public static bool Exists(string path) => File.Exists(path) || Directory.Exists(path);
}
