/*
 * Packs the request's sources into one ZIP at the output path on a worker thread. A plain file
 * goes in at the archive's root under its own name; a folder goes in whole, each entry named
 * relative to the folder's parent.
 */
using System.IO.Compression;
using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Models;
using Pelritor.Core.Presets;

namespace Pelritor.Engines.Archives;

/// <summary>Files and folders of any kind to ZIP: each to its own archive, or all into one.</summary>
public sealed class ZipConverter : IConverter
{
    public string Id => "archive";

    /// <summary>
    /// Any source, of a known format or null, is taken; only the target decides.
    /// </summary>
    public bool Accepts(FileFormat? source, Preset preset) => preset.TargetFormat == "zip";

    public EngineStatus Status() => EngineStatus.BuiltIn;

    public Task ConvertAsync(ConversionRequest request, CancellationToken cancellationToken) => Task.Run(() =>
    {
        using var archive = ZipFile.Open(request.Output, ZipArchiveMode.Create);
        foreach (var source in request.Sources.Select(Path.GetFullPath))
        {
            // Trimming the trailing separator lets the name and parent below come out right:
            // "/a/docs/" gives "docs" under "/a".
            var trimmed = source.TrimEnd(Path.DirectorySeparatorChar);
            if (!Directory.Exists(trimmed))
            {
                archive.CreateEntryFromFile(trimmed, Path.GetFileName(trimmed));
                continue;
            }
            // A folder keeps its name and its inner layout, empty folders included.
            var parent = Path.GetDirectoryName(trimmed)!;
            archive.CreateEntry(Path.GetRelativePath(parent, trimmed).Replace('\\', '/') + "/");
            foreach (var entry in Directory.EnumerateFileSystemEntries(trimmed, "*", SearchOption.AllDirectories))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Names use '/' whatever the system's separator, so "/a/docs/x/y.txt" becomes
                // "docs/x/y.txt"; a trailing '/' marks a folder entry.
                var name = Path.GetRelativePath(parent, entry).Replace('\\', '/');
                if (Directory.Exists(entry))
                    archive.CreateEntry(name + "/");
                else
                    archive.CreateEntryFromFile(entry, name);
            }
        }
    }, cancellationToken);
}
