namespace Pelritor.Core.Profiles;

/// <summary>A named set of presets offered together in the quick menu.</summary>
public sealed class ToolbarProfile
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "";

    /// <summary>A string key for the name of a built-in profile, so it follows the language.</summary>
    public string? NameKey { get; set; }

    public List<string> PresetIds { get; set; } = [];

    /// <summary>The profile used for files no other profile is made for; it mixes every kind.</summary>
    public bool IsFallback { get; set; }
}
