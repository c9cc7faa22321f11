namespace Pelritor.App.Services;

/// <summary>One release's level and its summary lines by culture code.</summary>
public sealed record ReleaseNote(
    string Version,
    UpdateLevel Level,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Summaries);
