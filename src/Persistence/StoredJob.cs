using Pelritor.Core.Presets;

namespace Pelritor.Persistence;

/// <summary>A job as the journal keeps it.</summary>
public sealed class StoredJob
{
    public string Id { get; set; } = "";
    public string PresetName { get; set; } = "";
    public Preset Preset { get; set; } = new();

    /// <summary>queued, running, completed, failed, cancelled, or interrupted when the program ended during it.</summary>
    public string State { get; set; } = "queued";

    public DateTimeOffset UpdatedAt { get; set; }
    public IReadOnlyList<string> SourceFiles { get; set; } = [];

    /// <summary>The sources that are neither done nor skipped.</summary>
    public IReadOnlyList<string> PendingSources { get; set; } = [];

    public IReadOnlyList<string> Outputs { get; set; } = [];
    public IReadOnlyList<StoredJobFile> Files { get; set; } = [];
    public string? ErrorSummary { get; set; }

    /// <summary>The job started to recover or retry this one, once there is one.</summary>
    public string? RecoveryJobId { get; set; }
}

/// <summary>What became of one source: done, failed or skipped.</summary>
public sealed record StoredJobFile(
    string SourcePath,
    string State,
    string? OutputPath = null,
    string? ErrorKey = null,
    string? ErrorDetail = null);
