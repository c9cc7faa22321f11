using Pelritor.App.ViewModels;
using Pelritor.Core.Conversion;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Core.Presets;

namespace Pelritor.App.Services;

/// <summary>Starts conversions: each becomes a job on the queue and a view of it for the page that asked.</summary>
public sealed class ConversionService(JobQueue queue, ILocalizer loc, IPlatformServices platform)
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

    /// <summary>Runs the preset again on the sources that still exist; null when none does.</summary>
    public JobViewModel? Retry(IReadOnlyList<string> sources, Preset preset)
    {
        var existing = sources.Where(Exists).ToList();
        return existing.Count == 0 ? null : Start(existing, preset);
    }

    public static bool Exists(string path) => File.Exists(path) || Directory.Exists(path);
}
