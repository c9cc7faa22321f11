using Pelritor.Core.Localization;

namespace Pelritor.App.ViewModels;

public static class FormatLabels
{
    /// <summary>The readable name of a target format: its "format.&lt;id&gt;" string, else the id in capitals.</summary>
    public static string NameOf(ILocalizer loc, string formatId)
    {
        var key = "format." + formatId;
        var name = loc[key];
        return name == key ? formatId.ToUpperInvariant() : name;
    }
}
