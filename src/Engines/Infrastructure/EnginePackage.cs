namespace Pelritor.Engines.Infrastructure;

/// <summary>
/// A tool package by its id; what to download for it, its version and unpacked size come from the
/// package server's index, and a package the index does not offer has none.
/// </summary>
public sealed record EnginePackage(string Id)
{
    /// <summary>The system and processor the package's programs run on, as <see cref="EngineDownloads.Platform"/>.</summary>
    public string? Platform { get; init; }

    public string? Version { get; init; }

    /// <summary>Bytes the programs take once unpacked.</summary>
    public long InstalledSize { get; init; }

    public IReadOnlyList<EngineComponent> Components { get; init; } = [];
}

/// <summary>One zip file of a package: where it is, and the size and SHA-256 it must have.</summary>
public sealed record EngineComponent(string Url, long Size, string Sha256);
