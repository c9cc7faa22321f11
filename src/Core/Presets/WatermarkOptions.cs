namespace Pelritor.Core.Presets;

public enum WatermarkPosition
{
    TopLeft,
    Top,
    TopRight,
    Left,
    Center,
    Right,
    BottomLeft,
    Bottom,
    BottomRight
}

/// <summary>The text or logo a preset puts on its output.</summary>
public sealed class WatermarkOptions
{
    public bool Enabled { get; set; }
    public string Text { get; set; } = "";

    /// <summary>An image file drawn instead of the text; empty for none.</summary>
    public string LogoPath { get; set; } = "";

    public string FontFamily { get; set; } = "Noto Sans";
    public string Color { get; set; } = "#000000";

    /// <summary>Size as a share of the page's width rather than in points.</summary>
    public bool UseRelativeSize { get; set; } = true;

    /// <summary>Percent of the page's width, 1 to 100.</summary>
    public double RelativeSize { get; set; } = 40;

    /// <summary>Points, 4 to 512.</summary>
    public double FontSize { get; set; } = 48;

    /// <summary>Percent, 1 to 100.</summary>
    public double Opacity { get; set; } = 30;

    /// <summary>Degrees, -180 to 180.</summary>
    public double Rotation { get; set; } = -30;

    public WatermarkPosition Position { get; set; } = WatermarkPosition.Center;

    /// <summary>Percent of the page kept clear at its edges, 0 to 45.</summary>
    public double Margin { get; set; } = 5;

    /// <summary>Repeats the mark over the whole page.</summary>
    public bool Tile { get; set; }

    public WatermarkOptions Clone() => (WatermarkOptions)MemberwiseClone();

    /// <summary>Throws ArgumentException naming the first value out of its range.</summary>
    public void Validate()
    {
        static void Range(double value, double min, double max, string name)
        {
            if (!double.IsFinite(value) || value < min || value > max)
                throw new ArgumentException($"{name} must lie between {min} and {max}.", name);
        }

        if (Enabled && string.IsNullOrWhiteSpace(Text) && string.IsNullOrWhiteSpace(LogoPath))
            throw new ArgumentException("A watermark needs a text or a logo.", nameof(Text));
        Range(RelativeSize, 1, 100, nameof(RelativeSize));
        Range(FontSize, 4, 512, nameof(FontSize));
        Range(Opacity, 1, 100, nameof(Opacity));
        Range(Rotation, -180, 180, nameof(Rotation));
        Range(Margin, 0, 45, nameof(Margin));
        if (!Enum.IsDefined(Position))
            throw new ArgumentException("Unknown watermark position.", nameof(Position));
    }
}
