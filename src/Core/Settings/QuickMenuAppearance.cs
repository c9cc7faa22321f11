using System.Text.Json;
using System.Text.RegularExpressions;

namespace Pelritor.Core.Settings;

/// <summary>How the quick menu comes into place when it opens.</summary>
public enum QuickMenuMotion
{
    Grow,
    Fade,
    Slide,
    Spin,
    None
}

/// <summary>A picture laid over the quick menu's buttons.</summary>
public sealed class QuickMenuTextureLayer
{
    /// <summary>"builtin:default" for the texture the program ships, else the file name of one imported into the data folder.</summary>
    public string TextureId { get; set; } = QuickMenuAppearance.DefaultTexture;
    public bool Enabled { get; set; } = true;

    /// <summary>0 to 1.</summary>
    public double Opacity { get; set; } = 0.5;

    /// <summary>0.25 to 4.</summary>
    public double Scale { get; set; } = 1;

    /// <summary>-1 to 1, in parts of the picture's width and height.</summary>
    public double OffsetX { get; set; }

    public double OffsetY { get; set; }
}

/// <summary>
/// The quick menu's looks. The palette and the motion always apply; opacity, textures, text size
/// and blur only when <see cref="LayeredEnabled"/> is on.
/// </summary>
public sealed partial class QuickMenuAppearance
{
    public const string DefaultTexture = "builtin:default";
    public const int MaxTextureLayers = 4;

    private static readonly JsonSerializerOptions CloneOptions = new();

    public bool LayeredEnabled { get; set; }

    /// <summary>Hex colours the entries take in turn.</summary>
    public List<string> Palette { get; set; } = ["#E7B65A", "#DE8B73", "#78AE92", "#A49CC4", "#D5B776", "#8FA8B0"];

    /// <summary>0 to 1: how solid the buttons are drawn.</summary>
    public double BaseOpacity { get; set; } = 0.9;

    /// <summary>0 to 1: how strongly the texture layers show.</summary>
    public double TextureIntensity { get; set; } = 0.5;

    /// <summary>The entries' label size in pixels.</summary>
    public double MenuTextSize { get; set; } = 14;

    public bool DesktopBlur { get; set; }

    /// <summary>0 to 30 pixels; 0 asks for no blur.</summary>
    public double BackdropBlur { get; set; } = 12;

    public List<QuickMenuTextureLayer> Layers { get; set; } = [];

    public QuickMenuMotion Motion { get; set; }

    /// <summary>The open animation's length in milliseconds.</summary>
    public double AnimationDuration { get; set; } = 200;

    /// <summary>0 to 1: how far the menu moves, grows or turns as it opens.</summary>
    public double AnimationIntensity { get; set; } = 0.5;

    /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
    public static bool IsColor(string text) => HexColor().IsMatch(text);

    public QuickMenuAppearance Clone() =>
        JsonSerializer.Deserialize<QuickMenuAppearance>(JsonSerializer.SerializeToUtf8Bytes(this, CloneOptions), CloneOptions)!;

    [GeneratedRegex("^#([0-9A-Fa-f]{6}|[0-9A-Fa-f]{8})$")]
    private static partial Regex HexColor();
}
