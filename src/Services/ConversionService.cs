using Pelritor.App.ViewModels;
using Pelritor.Core.Conversion;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;

namespace Pelritor.App.Services;

/// <summary>Starts conversions: each becomes a job on the queue and a view of it for the page that asked.</summary>
public sealed class ConversionService(JobQueue queue, ILocalizer loc, IPlatformServices platform, UserDataStore store)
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

    public static bool Exists(string path) => File.Exists(path) || Directory.Exists(path);
}
