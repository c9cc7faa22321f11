using Pelritor.Core.Formats;
using Pelritor.Core.Models;
using Pelritor.Core.Presets;

namespace Pelritor.Core.Conversion;

/// <summary>One piece of work: the sources that become the one output file, made after the preset.</summary>
public sealed record ConversionRequest(IReadOnlyList<string> Sources, string Output, Preset Preset);

/// <summary>Turns files of some kinds into the target format of a preset.</summary>
public interface IConverter
{
    string Id { get; }

    /// <summary>Whether it makes the preset's target from this kind of source; null is a file of an unknown kind.</summary>
    bool Accepts(FileFormat? source, Preset preset);

    EngineStatus Status();

    /// <summary>Writes the output; a failure it can name throws <see cref="ConversionException"/>.</summary>
    Task ConvertAsync(ConversionRequest request, CancellationToken cancellationToken);
}

/// <summary>
/// A conversion that failed for a reason the user can be told: a string key, any detail, and the
/// source to blame when it is one of several.
/// </summary>
public sealed class ConversionException(string errorKey, string? detail = null, string? sourcePath = null)
    : Exception(detail ?? errorKey)
{
    public string ErrorKey { get; } = errorKey;
    public string? Detail { get; } = detail;
    public string? SourcePath { get; } = sourcePath;
}
