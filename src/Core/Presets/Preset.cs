using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pelritor.Core.Presets;

public enum PresetKind
{
    Conversion,
    Group
}

/// <summary>What happens when an output name is already taken.</summary>
public enum ConflictPolicy
{
    Rename,
    Overwrite,
    Skip,
    Ask
}

/// <summary>A recipe: what to convert to, how, and where the results go.</summary>
public sealed class Preset
{
    private static readonly JsonSerializerOptions CloneOptions = new();

    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "";

    /// <summary>A string key for the name of a built-in preset, so it follows the language.</summary>
    public string? NameKey { get; set; }

    public PresetKind Kind { get; set; }

    /// <summary>Id of the format made, such as "jpg"; "group" for a group.</summary>
    public string TargetFormat { get; set; } = "";

    /// <summary>1 to 100, for the formats that trade size for quality.</summary>
    public int Quality { get; set; } = 90;

    /// <summary>The presets a group runs, in order.</summary>
    public List<string> SubPresetIds { get; set; } = [];

    public PdfOptions Pdf { get; set; } = new();
    public ImageOptions Image { get; set; } = new();
    public ArchiveOptions Archive { get; set; } = new();
    public OutputRule Output { get; set; } = new();
    public WatermarkOptions Watermark { get; set; } = new();

    [JsonIgnore]
    public bool IsGroup => Kind == PresetKind.Group;

    /// <summary>Whether every source goes into one output rather than one output each.</summary>
    [JsonIgnore]
    public bool CombinesSources => TargetFormat switch
    {
        "pdf" => Pdf.MergeIntoSingle,
        "tiff" => Image.MultiPageTiff,
        "zip" => Archive.CombineIntoOne,
        _ => false
    };

    /// <summary>A deep copy, to edit or to keep with a job.</summary>
    public Preset Clone() => JsonSerializer.Deserialize<Preset>(JsonSerializer.SerializeToUtf8Bytes(this, CloneOptions), CloneOptions)!;
}

public sealed class PdfOptions
{
    /// <summary>All sources become the pages of one PDF.</summary>
    public bool MergeIntoSingle { get; set; }
}

public sealed class ImageOptions
{
    /// <summary>All images become the pages of one TIFF.</summary>
    public bool MultiPageTiff { get; set; }
}

public sealed class ArchiveOptions
{
    /// <summary>All files and folders go into one archive.</summary>
    public bool CombineIntoOne { get; set; }
}

public sealed class OutputRule
{
    /// <summary>Where results go; null puts each beside its source.</summary>
    public string? Folder { get; set; }

    public ConflictPolicy Conflict { get; set; }
}
