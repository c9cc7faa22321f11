using Pelritor.Core.Formats;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;
using Pelritor.Engines.Watermarks;
using Pelritor.Persistence;

namespace Pelritor.Core.Conversion;

/// <summary>
/// Runs conversion jobs one at a time in the background, choosing each output's converter and
/// name, and writes every step of a job to the journal.
/// </summary>
public sealed class JobQueue(ConverterCatalog catalog, IJobJournal journal, ILocalizer loc)
{
    private readonly Lock _lock = new();
    private Task _last = Task.CompletedTask;
    private int _waiting;

    public bool IsBusy => Volatile.Read(ref _waiting) > 0;

    /// <summary>Raised on the queue's thread when a job has ended.</summary>
    public event EventHandler<ConversionJob>? JobFinished;

    public void Enqueue(ConversionJob job)
    {
        Interlocked.Increment(ref _waiting);
        Save(job);
        lock (_lock)
            _last = _last.ContinueWith(_ => RunAsync(job), TaskScheduler.Default).Unwrap();
    }

    private async Task RunAsync(ConversionJob job)
    {
        try
        {
            var groups = job.Preset.CombinesSources
                ? [job.Sources]
                : job.Sources.Select(source => (IReadOnlyList<string>)[source]).ToList();
            job.Begin(groups.Count);
            Save(job);
            // Outputs made by this job and its own sources are never written over.
            var taken = new HashSet<string>(job.Sources.Select(Path.GetFullPath), StringComparer.Ordinal);
            foreach (var group in groups)
            {
                if (job.CancellationToken.IsCancellationRequested) break;
                job.Converting(group[0]);
                var files = await ConvertAsync(group, job.Preset, taken, job.CancellationToken);
                if (files is null) break;
                job.Record(files);
                Save(job);
            }
        }
        finally
        {
            job.End();
            Save(job);
            Interlocked.Decrement(ref _waiting);
            JobFinished?.Invoke(this, job);
            job.Complete();
        }
    }

    /// <summary>One output from its sources; null when cancelled, which leaves them pending.</summary>
    private async Task<IReadOnlyList<StoredJobFile>?> ConvertAsync(
        IReadOnlyList<string> sources, Preset preset, HashSet<string> taken, CancellationToken cancellationToken)
    {
        IReadOnlyList<StoredJobFile> All(string state, string? output = null, string? key = null, string? detail = null) =>
            sources.Select(source => new StoredJobFile(source, state, output, key, detail)).ToList();

        var converter = catalog.For(sources.Select(FormatRegistry.Detect).ToList(), preset);
        if (converter is null)
            return All("failed", key: "errors.unsupported");
        string? output;
        try
        {
            output = OutputFor(sources, preset, taken);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return All("failed", key: "errors.output_folder", detail: ex.Message);
        }
        if (output is null)
            return All("skipped");

        // Written under a name of its own beside the output, with the same extension so that the
        // engines recognise the format, and moved into place only once it is complete.
        var partial = Path.Combine(Path.GetDirectoryName(output)!,
            $"{Path.GetFileNameWithoutExtension(output)}.{Guid.NewGuid():N}.partial{Path.GetExtension(output)}");
        try
        {
            await converter.ConvertAsync(new ConversionRequest(sources, partial, preset), cancellationToken);
            if (preset.TargetFormat == "pdf")
                PdfWatermark.Apply(partial, preset.Watermark, cancellationToken);
            File.Move(partial, output, overwrite: true);
            taken.Add(output);
            return All("done", output);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return null;
        }
        catch (ConversionException ex)
        {
            // The source to blame fails alone; the others of a merged output stay pending.
            return ex.SourcePath is { } failed
                ? [new StoredJobFile(failed, "failed", ErrorKey: ex.ErrorKey, ErrorDetail: ex.Detail)]
                : All("failed", key: ex.ErrorKey, detail: ex.Detail);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return All("failed", key: "errors.conversion_failed", detail: ex.Message);
        }
        finally
        {
            Delete(partial);
        }
    }

    /// <summary>
    /// The output's path: in the preset's folder, else beside the first source, named after that
    /// source. A name in use is renamed "name (2)", skipped (null) or written over, as the preset
    /// says; Ask cannot be asked in the background and renames too.
    /// </summary>
    private static string? OutputFor(IReadOnlyList<string> sources, Preset preset, HashSet<string> taken)
    {
        var first = Path.GetFullPath(sources[0]);
        var folder = preset.Output.Folder ?? Path.GetDirectoryName(first.TrimEnd(Path.DirectorySeparatorChar))!;
        Directory.CreateDirectory(folder);
        var name = Path.GetFileName(first.TrimEnd(Path.DirectorySeparatorChar));
        var extension = FormatRegistry.ExtensionOf(name);
        var stem = extension.Length > 0 && !Directory.Exists(first) ? name[..^(extension.Length + 1)] : name;
        var output = Path.Combine(folder, $"{stem}.{preset.TargetFormat}");
        bool InUse(string path) => File.Exists(path) || Directory.Exists(path) || taken.Contains(path);
        if (!InUse(output))
            return output;
        if (preset.Output.Conflict == ConflictPolicy.Skip)
            return null;
        if (preset.Output.Conflict == ConflictPolicy.Overwrite && !taken.Contains(output))
            return output;
        for (var number = 2; ; number++)
        {
            var renamed = Path.Combine(folder, $"{stem} ({number}).{preset.TargetFormat}");
            if (!InUse(renamed))
                return renamed;
        }
    }

    private static void Delete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A leftover partial file is harmless; the output itself is complete or absent.
        }
    }

    private void Save(ConversionJob job) => journal.Save(job.ToStored(loc));
}
