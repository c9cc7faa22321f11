namespace Pelritor.Core.Settings;

/// <summary>
/// The ten interface styles. The palette catalog, the style picker and the theme service each
/// name them in their own words, so the picker's and the service's names are aliases of the
/// catalog's. The fallback arms (catalog HighReadability, service WorkshopLight, the picker's
/// teal default) are one style. The picker asks the service for artwork only for Frost and Nord,
/// and the service has artwork only for TitaniumWorkshop and NightAtlas. Tahoe's preview stops
/// are Heaven's accent-button colours. The other picker names follow the nearest colours of
/// their gradient and edge against the catalog's tables; SoftWorkspace's purple shadows put it
/// on Curiosity, and ClassicSoftX, the flat style, is Water, the one flat preview.
/// </summary>
public enum ThemeInterfaceStyle
{
    HighReadability,
    HighContrast,
    Curiosity,
    Console,
    Press,
    Studio,
    Industrial,
    Warm,
    Sketch,
    Blueprint,

    WorkshopLight = HighReadability,
    Arbutus = HighContrast,
    Cotton = Curiosity,
    SoftWorkspace = Curiosity,
    Frost = Console,
    TitaniumWorkshop = Console,
    Nord = Press,
    NightAtlas = Press,
    Tahoe = Studio,
    Heaven = Studio,
    Water = Industrial,
    ClassicSoftX = Industrial,
    Fog = Warm,
    Willow = Sketch,
    Sapphire = Blueprint
}

public enum ThemeMode
{
    System,
    Light,
    Dark
}

public enum InterfaceFontStyle
{
    Modern,
    Display,
    System
}

public sealed class ThemeSettings
{
    public ThemeInterfaceStyle InterfaceStyle { get; set; }
    public ThemeMode Mode { get; set; }

    /// <summary>Hex colour; empty or unreadable falls back to the service's default accent.</summary>
    public string? Accent { get; set; }

    public double CornerRadius { get; set; } = 12;
    public bool ReduceMotion { get; set; }
    public InterfaceFontStyle FontStyle { get; set; }
    public double MenuTextSize { get; set; } = 18;
    public CustomTheme? Custom { get; set; }
}

/// <summary>Base colours laid over the palette per variant, keyed page, surface, border, text ...</summary>
public sealed class CustomTheme
{
    public Dictionary<string, string>? Light { get; set; }
    public Dictionary<string, string>? Dark { get; set; }
}
