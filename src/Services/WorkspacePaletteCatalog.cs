/*
 * Supplies fixed hex color sets for workspace theming: one shared accent list, plus a twelve-entry
 * color array for each interface style in light or dark mode. Colors picks an array with a tuple
 * switch and falls back to the HighReadability set for any style without its own arms.
 */
using System.Collections.Generic;
using Pelritor.Core.Settings;

namespace Pelritor.App.Services;

internal static class WorkspacePaletteCatalog
{
    /// <summary>
    /// Array.AsReadOnly stops callers from replacing entries in this shared list. The same twelve
    /// accents serve every style and mode.
    /// </summary>
    internal static IReadOnlyList<string> Accents { get; } = System.Array.AsReadOnly(new[]
    {
        "#6958F2", "#007DE0", "#008E9B", "#079C78", "#E34779", "#F0665B",
        "#C947BF", "#E5A018", "#4A596D", "#A2AEBD", "#A7431A", "#F0B34C"
    });

    /// <summary>
    /// Each call builds a new array, so a caller that edits its result does not affect later calls.
    /// For a style with no arm of its own, Colors(style, true) recurses once into (HighReadability,
    /// true) and returns the set that starts with #101F29. The recursion stops there because both
    /// HighReadability pairs have explicit arms, and the dark flag passes through unchanged.
    /// </summary>
    internal static string[] Colors(ThemeInterfaceStyle style, bool dark) => (style, dark) switch
    {
        (ThemeInterfaceStyle.HighContrast, false) =>
            new[] { "#EEF4FB", "#FBFDFF", "#E8F1FB", "#173657", "#48617E", "#A12646", "#226F4B", "#7D4C0A", "#B8CCE1", "#E4EDF8", "#D7EAFD", "#B4D6F0" },
        (ThemeInterfaceStyle.HighContrast, true) =>
            new[] { "#10233B", "#203B58", "#172E48", "#ECF6FF", "#BDD3E9", "#FFB0C7", "#86DDBD", "#FFD08C", "#5D82A6", "#152D46", "#294D73", "#5A83AB" },
        (ThemeInterfaceStyle.HighReadability, false) =>
            new[] { "#DDEDEB", "#EFF8F6", "#CFE2E0", "#143841", "#35545F", "#A82448", "#076354", "#784A0D", "#9DBBBE", "#C6DEDC", "#B8D6E6", "#ACCED1" },
        (ThemeInterfaceStyle.HighReadability, true) =>
            new[] { "#101F29", "#1E3541", "#172D38", "#E8FAFA", "#AFCCD2", "#FFA8B8", "#6FDFBD", "#FFC879", "#49656E", "#142832", "#244B5B", "#315664" },
        (ThemeInterfaceStyle.Curiosity, false) =>
            new[] { "#E9E1FA", "#F4F0FE", "#DDD2F0", "#2B2548", "#554568", "#AB2850", "#12675B", "#805019", "#B8A4D0", "#DAD2EF", "#CDB8EF", "#F4C8DB" },
        (ThemeInterfaceStyle.Curiosity, true) =>
            new[] { "#21182F", "#332641", "#2B2038", "#FCF0FF", "#D4BDE8", "#FFABC4", "#94E2C5", "#FFD08D", "#6A4F82", "#241C35", "#513B69", "#5E4878" },
        (ThemeInterfaceStyle.Console, false) =>
            new[] { "#E3E7EC", "#F1F4F7", "#D5DCE4", "#212E3C", "#445266", "#A72445", "#146251", "#7D4D15", "#A3B0BF", "#CED6DF", "#BCC9D8", "#B7C4D1" },
        (ThemeInterfaceStyle.Console, true) =>
            new[] { "#181D25", "#292F38", "#222832", "#F2F5FA", "#C0CAD8", "#FFACC1", "#91DDBA", "#F4CC8E", "#566373", "#1E242D", "#374251", "#465263" },
        (ThemeInterfaceStyle.Press, false) =>
            new[] { "#CEDDE9", "#E8F1F8", "#BFCFDE", "#122D45", "#324F69", "#982344", "#075A54", "#704700", "#7E9AB4", "#B5CADD", "#A5C5E4", "#9DBAD4" },
        (ThemeInterfaceStyle.Press, true) =>
            new[] { "#111E2D", "#24384D", "#1A2D41", "#EBF6FF", "#B5D1E6", "#FFAAC6", "#79DDBE", "#FFD08C", "#557A9B", "#17293C", "#315371", "#416687" },
        (ThemeInterfaceStyle.Studio, false) =>
            new[] { "#D9EEF0", "#EDF8FA", "#C5E2E8", "#0C3046", "#31566D", "#A31D48", "#00615A", "#784A14", "#86ADBF", "#B7D6E0", "#A3D8E4", "#99C7D6" },
        (ThemeInterfaceStyle.Studio, true) =>
            new[] { "#081823", "#142D3E", "#102433", "#E9FAFF", "#A7D1E0", "#FFA9C3", "#62E2C2", "#FFD080", "#376B83", "#0B2130", "#164C63", "#22647A" },
        (ThemeInterfaceStyle.Industrial, false) =>
            new[] { "#E1E6ED", "#F1F4F9", "#DCE4EE", "#203047", "#52637B", "#A7273F", "#226F4B", "#80500E", "#7A8AA0", "#D8E1EC", "#CFDCEB", "#C3D2E4" },
        (ThemeInterfaceStyle.Industrial, true) =>
            new[] { "#252D38", "#344050", "#2C3746", "#EDF3FB", "#C1CCDB", "#FFABB7", "#91D7AF", "#FFD092", "#687B95", "#273242", "#4E4650", "#536176" },
        (ThemeInterfaceStyle.Warm, false) =>
            new[] { "#DCE3EB", "#EDF2F8", "#D2DDE8", "#233248", "#475B73", "#A62540", "#176447", "#775013", "#94A4B8", "#CFDAE6", "#DAD2C0", "#BAC7D7" },
        (ThemeInterfaceStyle.Warm, true) =>
            new[] { "#1F2A39", "#2C3D53", "#192536", "#E9F0F8", "#AFBED1", "#FFADBA", "#8BD4AC", "#F0B34C", "#8194AF", "#233247", "#4A4133", "#4B5E78" },
        (ThemeInterfaceStyle.Sketch, false) =>
            new[] { "#DCECF6", "#F0F7FC", "#CEE2F0", "#153954", "#3E5B73", "#A12646", "#0B6551", "#7D4C0A", "#89ABC4", "#C8DDEC", "#AFD0E9", "#A7CBE4" },
        (ThemeInterfaceStyle.Sketch, true) =>
            new[] { "#152638", "#263D54", "#1D3147", "#EDF7FF", "#BCD4E8", "#FFB0C7", "#86DDBD", "#FFD08C", "#6287A8", "#192D42", "#325A7C", "#3C688B" },
        (ThemeInterfaceStyle.Blueprint, false) =>
            new[] { "#D5E3F8", "#EBF2FE", "#C8D9F0", "#173762", "#354F77", "#9F2546", "#075B4E", "#76470D", "#7C9BC8", "#BED2ED", "#ACC7ED", "#A2BEE5" },
        (ThemeInterfaceStyle.Blueprint, true) =>
            new[] { "#0D1D38", "#1C3154", "#142644", "#EDF4FF", "#B6CDED", "#FFB1CA", "#82DDBE", "#FFD180", "#4F74A6", "#102442", "#294F83", "#35659C" },
        _ => Colors(ThemeInterfaceStyle.HighReadability, dark)
    };
}
