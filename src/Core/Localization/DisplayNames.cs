using Pelritor.Core.Presets;
using Pelritor.Core.Profiles;

namespace Pelritor.Core.Localization;

/// <summary>
/// A built-in preset or profile carries a string key and no name, so it reads in the active
/// language until the user names it; the name given then wins.
/// </summary>
public static class DisplayNames
{
    public static string DisplayName(this ILocalizer loc, Preset preset) => Of(loc, preset.Name, preset.NameKey);

    public static string DisplayName(this ILocalizer loc, ToolbarProfile profile) => Of(loc, profile.Name, profile.NameKey);

    private static string Of(ILocalizer loc, string name, string? key) =>
        name.Length == 0 && key is not null ? loc[key] : name;
}
