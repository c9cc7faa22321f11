/*
 * Turns a ThemeSettings value, a language code and optional custom base colors into Avalonia
 * application resources, so controls that look these keys up restyle at runtime. Apply writes
 * shared values straight into Application.Current.Resources: accent shades, radii, layout metrics
 * and preview art. It then calls ApplyTypographyResources, which adjusts the navigation width just
 * written, and builds one light and one dark ThemeDictionaries entry through ApplyPalette. Each
 * palette starts from catalog colors plus custom overrides, then passes through
 * ApplyMaterialLayers, ApplyNeumorphicLayers and, for Heaven only, ApplyHeavenLayers; each layer
 * reads brushes stored by earlier steps and overwrites keys they share. Mix, Shade, ReadableInk,
 * Contrast and the gradient builders derive the computed colors, and decoded preview bitmaps are
 * shared through a locked static cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using Pelritor.Core.Platform;
using Pelritor.Core.Settings;

namespace Pelritor.App.Services;

/// <summary>
/// Applies workspace color schemes and type scale at runtime through ThemeDictionaries swaps.
/// </summary>
public sealed class ThemeService
{
    /// <summary>
    /// Decoded preview bitmaps keyed by absolute asset URI and shared by every ThemeService
    /// instance. WorkspaceArtwork does its lookup and decode while holding a lock on this
    /// dictionary, so each URI that decodes successfully is decoded once and later calls get the
    /// same Bitmap object.
    /// </summary>
    private static readonly Dictionary<string, Avalonia.Media.Imaging.Bitmap> ArtworkCache = new(StringComparer.Ordinal);

    // Assignable accent swatches.
    public static readonly IReadOnlyList<string> Swatches = WorkspacePaletteCatalog.Accents;

    // Custom theme color keys mapped onto palette brush resources.
    internal static readonly IReadOnlyDictionary<string, string> CustomBrushKeys = new Dictionary<string, string>
    {
        ["page"] = "PageBrush",
        ["surface"] = "SurfaceBrush",
        ["surfaceAlt"] = "SurfaceAltBrush",
        ["border"] = "SubtleBorderBrush",
        ["text"] = "TextPrimaryBrush",
        ["textSecondary"] = "TextSecondaryBrush",
        ["danger"] = "DangerBrush",
        ["success"] = "SuccessBrush",
        ["warning"] = "WarningBrush"
    };

    /// <summary>
    /// Platform hooks supplied at construction; the only member read is PrefersReducedMotion,
    /// through ReducedMotion.
    /// </summary>
    private IPlatformServices _platform;

    public ThemeService(IPlatformServices platform) => _platform = platform;

    // Type system: Noto Sans leads, Devanagari has its own family, and
    // Noto Sans KR/SC are ordered per active language (a font is listed only once).
    private const string Latin = "fonts:Pelritor#Noto Sans";
    /// <summary>
    /// Apply never uses the Korean and Chinese families at a fixed rank: ApplyTypographyResources
    /// puts the active language's family first among the two, and font fallback takes the first
    /// listed family that has a glyph.
    /// </summary>
    private const string Korean = "fonts:Pelritor#Noto Sans KR";
    private const string Chinese = "fonts:Pelritor#Noto Sans SC";
    private const string Devanagari = "fonts:Pelritor#Noto Sans Devanagari";
    /// <summary>
    /// Platform family names follow every bundled face in the chain, so they are consulted only
    /// after all bundled fonts.
    /// </summary>
    private const string SystemFallbacks =
        "Segoe UI, Nirmala UI, Malgun Gothic, Microsoft YaHei, PingFang SC, Apple SD Gothic Neo, Kohinoor Devanagari, sans-serif";

    /// <summary>
    /// Handed to Motion.Configure as a method group, so the platform property is read each time the
    /// delegate runs rather than once when Apply is called.
    /// </summary>
    private bool ReducedMotion() => _platform.PrefersReducedMotion;

    /// <summary>
    /// Picks the preview image for a style. Styles without their own image, and styles whose image
    /// asset is absent, fall back to the generic blur sample. The result comes from the shared
    /// cache, so callers receive one Bitmap per URI and must not dispose it.
    /// </summary>
    internal static Avalonia.Media.Imaging.Bitmap WorkspaceArtwork(ThemeInterfaceStyle style)
    {
        var fileName = style switch
        {
            ThemeInterfaceStyle.TitaniumWorkshop => "workspace-titanium.png",
            ThemeInterfaceStyle.NightAtlas => "workspace-night.png",
            _ => "blur-sample.png"
        };
        var uri = new Uri($"avares://HexFile/Assets/Previews/{fileName}");
        // Existence is checked before the cache lookup, so a missing style image resolves to the
        // fallback URI and shares the fallback's cache entry.
        if (!Avalonia.Platform.AssetLoader.Exists(uri))
        {
            uri = new Uri("avares://HexFile/Assets/Previews/blur-sample.png");
        }
        // The lock covers both lookup and decode, so two threads asking for the same URI cannot
        // both decode it. The stream is disposed when the block exits, after the Bitmap
        // constructor has consumed it.
        lock (ArtworkCache)
        {
            if (ArtworkCache.TryGetValue(uri.AbsoluteUri, out var cached))
            {
                return cached;
            }

            using var stream = Avalonia.Platform.AssetLoader.Open(uri);
            return ArtworkCache[uri.AbsoluteUri] = new Avalonia.Media.Imaging.Bitmap(stream);
        }
    }

    /// <param name="custom">Custom base colors applied over the palette.</param>
    public void Apply(ThemeSettings theme, string language, CustomTheme? custom = null)
    {
        // Throws before any resource is touched when no Application exists, so a failed call
        // leaves the current resources as they were.
        var app = Application.Current ?? throw new InvalidOperationException("No application.");
        var res = app.Resources;
        // Any integer that is not a defined ThemeInterfaceStyle falls back to WorkshopLight, so
        // every later switch sees a known style. SoftWorkspace, TitaniumWorkshop and NightAtlas
        // form the workspace group that drives panel, border and art settings below.
        var style = Enum.IsDefined(theme.InterfaceStyle) ? theme.InterfaceStyle : ThemeInterfaceStyle.WorkshopLight;
        var isWorkspace = style is ThemeInterfaceStyle.SoftWorkspace or ThemeInterfaceStyle.TitaniumWorkshop or ThemeInterfaceStyle.NightAtlas;
        // Any mode other than Light or Dark, including undefined values, maps to
        // ThemeVariant.Default, which lets Avalonia follow the platform's variant.
        app.RequestedThemeVariant = theme.Mode switch
        {
            ThemeMode.Light => ThemeVariant.Light,
            ThemeMode.Dark => ThemeVariant.Dark,
            _ => ThemeVariant.Default
        };

        // An accent string that Color.TryParse rejects falls back to the fixed default color
        // instead of throwing, so every later step gets a valid accent.
        var accent = Avalonia.Media.Color.TryParse(theme.Accent, out var parsedAccent) ? parsedAccent : Avalonia.Media.Color.Parse("#7F77DD");
        res["AccentColor"] = accent;
        res["AccentBrush"] = new SolidColorBrush(accent);
        // The soft and faint variants keep the accent color but set brush opacity to 18% and 9%,
        // so they tint whatever lies behind them instead of being mixed with a fixed background.
        res["AccentSoftBrush"] = new SolidColorBrush(accent, 0.18);
        res["AccentFaintBrush"] = new SolidColorBrush(accent, 0.09);
        // Text on accent fills is pure black or pure white, whichever ReadableInk finds has the
        // higher contrast against the accent.
        res["OnAccentBrush"] = new SolidColorBrush(ReadableInk(accent));
        res["SystemAccentColor"] = accent;
        // Shade moves each channel toward 255 for positive amounts and scales it toward 0 for
        // negative ones, keeping alpha. For example, a channel of 100 becomes 123 for Light1 (100
        // + 155 × 0.15) and 85 for Dark1.
        res["SystemAccentColorLight1"] = Shade(accent, 0.15);
        res["SystemAccentColorLight2"] = Shade(accent, 0.30);
        res["SystemAccentColorLight3"] = Shade(accent, 0.45);
        res["SystemAccentColorDark1"] = Shade(accent, -0.15);
        res["SystemAccentColorDark2"] = Shade(accent, -0.30);
        res["SystemAccentColorDark3"] = Shade(accent, -0.45);

        // Curvature: base radius scaled per style, with small and large variants.
        var radius = Math.Clamp(theme.CornerRadius, 0d, 28d);
        // Worked example: CornerRadius 20 with SoftWorkspace scales to 25, so SoftRadiusSmall is
        // Math.Round(13.75) = 14 and SoftRadiusLarge is Math.Round(33.75) = 34.
        var cornerScale = style switch
        {
            ThemeInterfaceStyle.SoftWorkspace => 1.25,
            ThemeInterfaceStyle.ClassicSoftX => 0.6,
            ThemeInterfaceStyle.NightAtlas => 0.85,
            _ => 1.0
        };
        // The input was clamped to 28 first, so the 32 cap can only bind for SoftWorkspace, the
        // one scale above 1 (28 × 1.25 = 35, capped to 32).
        radius = Math.Min(32, radius * cornerScale);
        res["SoftRadius"] = new CornerRadius(radius);
        res["SoftRadiusSmall"] = new CornerRadius(Math.Round(radius * 0.55));
        res["SoftRadiusLarge"] = new CornerRadius(Math.Round(radius * 1.35));
        // ControlCornerRadius matches SoftRadiusSmall and OverlayCornerRadius matches SoftRadius,
        // so stock control templates that read these keys share the app's curvature.
        res["ControlCornerRadius"] = new CornerRadius(Math.Round(radius * 0.55));
        res["OverlayCornerRadius"] = new CornerRadius(radius);

        // Composition metrics: explicit mode layout instead of one global shell with style tuning.
        res["ShellNavigationWidth"] = new Avalonia.Controls.GridLength(style switch
        {
            ThemeInterfaceStyle.ClassicSoftX => 220,
            ThemeInterfaceStyle.SoftWorkspace => 244,
            ThemeInterfaceStyle.TitaniumWorkshop => 238,
            ThemeInterfaceStyle.NightAtlas => 236,
            _ => 230
        });
        // Margins are given per edge (left, top, right, bottom). The default arm covers
        // WorkshopLight, Heaven and any other style not listed.
        res["PageContentMargin"] = style switch
        {
            ThemeInterfaceStyle.SoftWorkspace => new Thickness(32, 30, 32, 36),
            ThemeInterfaceStyle.ClassicSoftX => new Thickness(24, 22, 24, 28),
            ThemeInterfaceStyle.TitaniumWorkshop => new Thickness(30, 28, 30, 34),
            ThemeInterfaceStyle.NightAtlas => new Thickness(28, 26, 28, 32),
            _ => new Thickness(32, 26, 32, 32)
        };
        res["CardPadding"] = style switch
        {
            ThemeInterfaceStyle.SoftWorkspace => new Thickness(24, 20),
            ThemeInterfaceStyle.ClassicSoftX => new Thickness(16, 14),
            ThemeInterfaceStyle.TitaniumWorkshop => new Thickness(22, 18),
            ThemeInterfaceStyle.NightAtlas => new Thickness(20, 17),
            _ => new Thickness(18, 16)
        };
        res["NavigationItemPadding"] = style == ThemeInterfaceStyle.ClassicSoftX
            ? new Thickness(9, 2)
            : new Thickness(10, 2);
        // For Heaven, ApplyTypographyResources later replaces this default heading size and
        // weight, along with SectionFontSize, because that call runs after this block.
        res["HeadingFontSize"] = style switch
        {
            ThemeInterfaceStyle.SoftWorkspace => 29d,
            ThemeInterfaceStyle.ClassicSoftX => 23d,
            ThemeInterfaceStyle.TitaniumWorkshop => 27d,
            ThemeInterfaceStyle.NightAtlas => 26d,
            _ => 25d
        };
        res["HeadingFontWeight"] = style == ThemeInterfaceStyle.SoftWorkspace
            ? FontWeight.Bold
            : FontWeight.SemiBold;
        res["SectionFontSize"] = style == ThemeInterfaceStyle.ClassicSoftX ? 15d : 17d;
        res["BrandFontSize"] = style == ThemeInterfaceStyle.SoftWorkspace ? 27d : 26d;
        res["CardBorderThickness"] = new Thickness(1);
        // Non-workspace styles get zero panel margin here, and zero panel radius and border
        // thickness just below, so no inset panel frame is drawn for them.
        res["WorkspacePanelMargin"] = new Thickness(style switch
        {
            ThemeInterfaceStyle.SoftWorkspace => 12,
            ThemeInterfaceStyle.TitaniumWorkshop => 10,
            ThemeInterfaceStyle.NightAtlas => 8,
            _ => 0
        });
        // Workspace panels use the same rounded value as SoftRadiusLarge, so panel corners follow
        // the scaled radius.
        res["WorkspacePanelRadius"] = new CornerRadius(isWorkspace ? Math.Round(radius * 1.35) : 0d);
        res["WorkspacePanelBorderThickness"] = new Thickness(isWorkspace ? 1 : 0);
        res["WorkspaceArtVisible"] = isWorkspace;
        // A bitmap is resolved for every style, including styles with art hidden, because
        // WorkspaceArtwork always returns an image through its fallback.
        res["WorkspaceArtSource"] = WorkspaceArtwork(style);
        // Feature art shows only for TitaniumWorkshop and NightAtlas at a fixed 0.46 opacity. The
        // per-variant art opacities are set later by ApplyMaterialLayers.
        res["WorkspaceFeatureArtVisible"] = style is ThemeInterfaceStyle.TitaniumWorkshop or ThemeInterfaceStyle.NightAtlas;
        res["WorkspaceFeatureArtOpacity"] = 0.46;
        // The arrays are in preference order, as Avalonia's transparency level hint reads them.
        // Only SoftWorkspace asks for acrylic blur, with plain transparency as the next choice.
        res["WorkspaceTransparencyLevels"] = style == ThemeInterfaceStyle.SoftWorkspace
            ? new[] { WindowTransparencyLevel.AcrylicBlur, WindowTransparencyLevel.Transparent }
            : new[] { WindowTransparencyLevel.None };

        // Must run after the layout block above. It reads the ShellNavigationWidth just set and
        // adds the menu-size offset to it, and for Heaven it overwrites the heading size, weight
        // and section size set above.
        ApplyTypographyResources(res, theme, language, style);

        // Both variants are rebuilt on every call whatever the mode, so a later change of
        // RequestedThemeVariant, or of the platform theme in Default mode, finds matching brushes
        // already in place. Each custom map applies only to its own variant, and a null custom
        // theme leaves catalog colors alone.
        ApplyPalette(res, ThemeVariant.Light, style, accent, custom?.Light);
        ApplyPalette(res, ThemeVariant.Dark, style, accent, custom?.Dark);

        // Motion receives both the saved setting and the platform preference callback.
        Motion.Configure(theme.ReduceMotion, ReducedMotion);
    }

    /// <summary>
    /// Builds a fresh dictionary for one variant and assigns it at the end, so nothing from the
    /// previous dictionary for that variant carries over.
    /// </summary>
    private static void ApplyPalette(Avalonia.Controls.IResourceDictionary res, ThemeVariant variant, ThemeInterfaceStyle style, Avalonia.Media.Color accent, IReadOnlyDictionary<string, string>? colors)
    {
        var dictionary = new Avalonia.Controls.ResourceDictionary();
        var dark = variant == ThemeVariant.Dark;
        // surfaceSet is read by position: entry i becomes brushKeys[i]. The catalog list must
        // follow this exact order, have at least twelve entries and hold only strings Color.Parse
        // accepts.
        var surfaceSet = WorkspacePaletteCatalog.Colors(style, dark);
        string[] brushKeys = [
            "PageBrush",
            "SurfaceBrush",
            "SurfaceAltBrush",
            "TextPrimaryBrush",
            "TextSecondaryBrush",
            "DangerBrush",
            "SuccessBrush",
            "WarningBrush",
            "SubtleBorderBrush",
            "ShellBrush",
            "NavigationSelectedBrush",
            "ShellIconBrush"
        ];
        for (var index = 0; index < brushKeys.Length; index++)
        {
            dictionary[brushKeys[index]] = new SolidColorBrush(Avalonia.Media.Color.Parse(surfaceSet[index]));
        }
        // Custom colors run after the catalog colors, so they win. They apply only to the nine
        // keys in CustomBrushKeys and only when the value parses; unknown keys and unparsable
        // colors are skipped silently. Shell, navigation-selection and shell-icon brushes cannot
        // be changed this way.
        foreach (var (key, value) in colors ?? new Dictionary<string, string>())
        {
            if (CustomBrushKeys.TryGetValue(key, out var resourceKey) && Avalonia.Media.Color.TryParse(value, out var color))
            {
                dictionary[resourceKey] = new SolidColorBrush(color);
            }
        }
        // The layer order is required. ApplyNeumorphicLayers and ApplyHeavenLayers read entries
        // that only ApplyMaterialLayers creates, such as ButtonBackgroundDisabled,
        // ButtonBorderBrushDisabled and the ButtonForeground states. A key written by several
        // layers keeps the last value.
        ApplyMaterialLayers(dictionary, style, dark, accent);
        ApplyNeumorphicLayers(dictionary, style, dark, accent);
        // Heaven runs last, so its fixed colors replace the computed button, toggle,
        // navigation-selection and card brushes for that style.
        if (style == ThemeInterfaceStyle.Heaven)
        {
            ApplyHeavenLayers(dictionary, dark);
        }

        // WorkspaceBrush is taken from the final PageBrush, so a custom page color carries into
        // it. If PageBrush is not a solid brush, the catalog's first color is used. SoftWorkspace
        // gets 0.78 brush opacity; every other style is opaque.
        var page = dictionary["PageBrush"] as ISolidColorBrush;
        var workspaceColor = page?.Color ?? Avalonia.Media.Color.Parse(surfaceSet[0]);
        dictionary["WorkspaceBrush"] = new SolidColorBrush(workspaceColor, style == ThemeInterfaceStyle.SoftWorkspace ? 0.78 : 1);
        // Navigation icons get a one-pixel downward shadow whose color follows the variant.
        dictionary["NavigationIconShadow"] = new Avalonia.Media.DropShadowEffect
        {
            BlurRadius = 1.5,
            OffsetX = 0,
            OffsetY = 1,
            Opacity = 0.3,
            Color = Avalonia.Media.Color.Parse(dark ? "#000000" : "#17212B")
        };
        // Replacing the variant's entry lets DynamicResource references to these keys re-resolve
        // to the new brushes.
        res.ThemeDictionaries[variant] = dictionary;
    }

    /// <summary>
    /// Derives card, field, button, expander and navigation brushes from the palette colors. Metal,
    /// carbon and soft flags select gradient card treatments; other styles get flat card brushes
    /// but still receive the gradient action faces below.
    /// </summary>
    private static void ApplyMaterialLayers(
        Avalonia.Controls.ResourceDictionary dictionary,
        ThemeInterfaceStyle style,
        bool dark,
        Avalonia.Media.Color accent)
    {
        // Read casts without checking, so each key it reads must already hold a solid brush.
        // ApplyPalette guarantees this by storing SolidColorBrush values for the palette keys
        // before any layer runs.
        Avalonia.Media.Color Read(string key) => ((ISolidColorBrush)dictionary[key]!).Color;
        var surface = Read("SurfaceBrush");
        var shell = Read("ShellBrush");
        var border = Read("SubtleBorderBrush");
        var soft = style == ThemeInterfaceStyle.SoftWorkspace;
        var classic = style == ThemeInterfaceStyle.ClassicSoftX;
        var metal = style == ThemeInterfaceStyle.TitaniumWorkshop;
        var carbon = style == ThemeInterfaceStyle.NightAtlas;
        var material = soft || metal || carbon;
        // A gold and a green tint, one value of each per variant, used by soft cards and by
        // navigation badges.
        var classicGold = Avalonia.Media.Color.Parse(dark ? "#B5A287" : "#FFE6AC");
        var classicGreen = Avalonia.Media.Color.Parse(dark ? "#598574" : "#B1E1C9");

        // Branches are tested in the order metal, carbon, soft, so exactly one applies and the
        // remaining styles get a flat surface brush. Carbon's bottom stop mixes twice: first a
        // small accent tint, then a darkening that is zero in dark mode.
        dictionary["CardMaterialBrush"] = metal
            ? MetalGradient(surface, dark, accent)
            : carbon
                ? MaterialGradient(
                    Mix(surface, Avalonia.Media.Colors.White, dark ? 0.06d : 0.12d),
                    surface,
                    Mix(Mix(surface, accent, dark ? 0.06d : 0.035d), Avalonia.Media.Colors.Black, dark ? 0d : 0.025d))
                : soft
                    ? MaterialGradient(
                        Mix(surface, classicGold, dark ? 0.06d : 0.12d),
                        surface,
                        Mix(surface, accent, dark ? 0.09d : 0.06d))
                    : new SolidColorBrush(surface);
        // Card strokes follow the same branch order; styles outside the three material flags use
        // the plain border color.
        dictionary["CardStrokeBrush"] = metal
            ? MaterialGradient(
                Mix(surface, Avalonia.Media.Colors.White, dark ? 0.36d : 0.9d),
                Mix(border, surface, 0.1d),
                Mix(border, accent, 0.16d))
            : carbon
                ? MaterialGradient(
                    Mix(border, Avalonia.Media.Colors.White, dark ? 0.16d : 0.4d),
                    border,
                    Mix(border, accent, 0.35d))
                : soft
                    ? MaterialGradient(
                        Mix(surface, classicGold, dark ? 0.28d : 0.64d),
                        Mix(border, surface, 0.3d),
                        Mix(border, accent, 0.18d))
                    : new SolidColorBrush(border);
        // Card shadows are chosen per style and variant, including a separate single-layer case
        // for ClassicSoftX. ApplyNeumorphicLayers later replaces this key.
        dictionary["CardShadow"] = Avalonia.Media.BoxShadows.Parse(
            metal
                ? dark
                    ? "0 1 2 0 #34090E15, 0 5 12 0 #25090E15"
                    : "0 1 1 0 #60FFFFFF, 0 5 10 0 #20222D39"
                : carbon
                    ? dark
                        ? "0 1 1 0 #2010151D, 0 4 10 0 #4D05080D"
                        : "0 1 2 0 #16222F40, 0 4 10 0 #12222F40"
                    : soft
                        ? dark
                            ? "0 2 3 0 #200A0710, 0 10 24 0 #240A0710"
                            : "0 2 3 0 #0C312538, 0 10 24 0 #10312538"
                        : classic
                            ? dark
                                ? "0 1 2 0 #26000000"
                                : "0 1 2 0 #0C23303B"
                            : dark
                                ? "0 1 3 0 #40000000, 0 8 24 0 #33000000"
                                : "0 1 3 0 #12000000, 0 6 18 0 #0D000000");
        // Material styles lay a nearly opaque page-colored content layer: 0.985 for carbon and
        // 0.97 for metal and soft. All other styles get Transparent.
        dictionary["WorkspaceContentBrush"] = material
            ? new SolidColorBrush(Read("PageBrush"), carbon ? 0.985 : 0.97)
            : Avalonia.Media.Brushes.Transparent;
        // Art opacity is zero for every style outside the three material flags. The shell opacity
        // below is shared by metal and carbon, with its own values for soft.
        dictionary["WorkspaceArtOpacity"] = metal
            ? dark ? 0.16d : 0.22d
            : carbon
                ? dark ? 0.20d : 0.12d
                : soft
                    ? dark ? 0.14d : 0.07d
                    : 0d;
        dictionary["ShellArtOpacity"] = metal || carbon
            ? dark ? 0.09d : 0.06d
            : soft
                ? dark ? 0.075d : 0.045d
                : 0d;
        // The field face mixes surface toward SurfaceAlt by 62% for carbon, 36% for soft and 20%
        // otherwise.
        dictionary["FieldMaterialBrush"] = new SolidColorBrush(Mix(surface, Read("SurfaceAltBrush"), carbon ? 0.62 : soft ? 0.36 : 0.2));
        dictionary["FieldBorderBrush"] = new SolidColorBrush(Mix(border, accent, 0.12));

        // Workspace actions receive a crafted, readable material face instead of the plain
        // accent border effect.
        var actionBase = Mix(surface, Read("SurfaceAltBrush"), dark ? 0.4 : 0.28);
        // The hover face adds more white to its top stop than the resting face (85% against 76% in
        // light mode) and more accent to its lower stops. The pressed face is a flat accent mix.
        var actionTopMaterialBrush = MaterialGradient(
            Mix(actionBase, Avalonia.Media.Colors.White, dark ? 0.10 : 0.76),
            actionBase,
            Mix(actionBase, accent, dark ? 0.045 : 0.035));
        var actionHoverMaterialBrush = MaterialGradient(
            Mix(actionBase, Avalonia.Media.Colors.White, dark ? 0.16 : 0.85),
            Mix(actionBase, accent, 0.09),
            Mix(actionBase, accent, dark ? 0.11 : 0.07));
        var actionPressedMaterialBrush = new SolidColorBrush(Mix(actionBase, accent, dark ? 0.16 : 0.13));
        var actionTopBorder = MaterialGradient(
            Mix(actionBase, Avalonia.Media.Colors.White, dark ? 0.28 : 0.90),
            Mix(border, accent, 0.24),
            Mix(border, accent, 0.30));
        dictionary["ButtonBackground"] = actionTopMaterialBrush;
        dictionary["ButtonBackgroundPointerOver"] = actionHoverMaterialBrush;
        dictionary["ButtonBackgroundPressed"] = actionPressedMaterialBrush;
        dictionary["ButtonBackgroundDisabled"] = new SolidColorBrush(Mix(surface, Read("SurfaceAltBrush"), 0.58));
        dictionary["ButtonBorderBrush"] = actionTopBorder;
        dictionary["ButtonBorderBrushPointerOver"] = new SolidColorBrush(Mix(border, accent, 0.52));
        dictionary["ButtonBorderBrushPressed"] = new SolidColorBrush(Mix(border, accent, 0.68));
        dictionary["ButtonBorderBrushDisabled"] = new SolidColorBrush(Mix(border, surface, 0.3));
        // Foregrounds reuse the palette's own brush objects, so every state shows the primary text
        // color except Disabled, which uses secondary text.
        dictionary["ButtonForeground"] = dictionary["TextPrimaryBrush"];
        dictionary["ButtonForegroundPointerOver"] = dictionary["TextPrimaryBrush"];
        dictionary["ButtonForegroundPressed"] = dictionary["TextPrimaryBrush"];
        dictionary["ButtonForegroundDisabled"] = dictionary["TextSecondaryBrush"];
        dictionary["ButtonSatinShadow"] = Avalonia.Media.BoxShadows.Parse(
            dark
                ? "0 1 0 0 #24FFFFFF, 0 3 7 0 #26090610"
                : "0 1 0 0 #A6FFFFFF, 0 3 7 0 #122C2234");
        // Focus ring made of two zero-offset shadows with spreads of 2 and 4: a page-colored gap
        // inside a text-colored ring. Each Color's string form is placed straight into the shadow
        // text.
        dictionary["ButtonFocusShadow"] = Avalonia.Media.BoxShadows.Parse(
            $"0 0 0 2 {Read("PageBrush")}, 0 0 0 4 {Read("TextPrimaryBrush")}");

        // Accent button faces are the accent darkened 10%, then a further 5.5% for pointer-over
        // and 12% for pressed. ReadableInk picks each foreground per face, so the text stays
        // readable as the face darkens.
        var accentMaterial = Mix(accent, Avalonia.Media.Colors.Black, 0.10d);
        var accentMaterialPointer = Mix(accentMaterial, Avalonia.Media.Colors.Black, 0.055d);
        var accentMaterialPressed = Mix(accentMaterial, Avalonia.Media.Colors.Black, 0.12d);
        dictionary["AccentButtonBackground"] = new SolidColorBrush(accentMaterial);
        dictionary["AccentButtonBackgroundPointerOver"] = new SolidColorBrush(accentMaterialPointer);
        dictionary["AccentButtonBackgroundPressed"] = new SolidColorBrush(accentMaterialPressed);
        dictionary["AccentButtonBackgroundDisabled"] = dictionary["ButtonBackgroundDisabled"];
        dictionary["AccentButtonForeground"] = new SolidColorBrush(ReadableInk(accentMaterial));
        dictionary["AccentButtonForegroundPointerOver"] = new SolidColorBrush(ReadableInk(accentMaterialPointer));
        dictionary["AccentButtonForegroundPressed"] = new SolidColorBrush(ReadableInk(accentMaterialPressed));
        dictionary["AccentButtonForegroundDisabled"] = dictionary["TextSecondaryBrush"];
        dictionary["AccentButtonBorderBrush"] = new SolidColorBrush(Mix(accentMaterial, Avalonia.Media.Colors.White, 0.28));
        dictionary["AccentButtonBorderBrushPointerOver"] = new SolidColorBrush(Mix(accentMaterialPointer, Avalonia.Media.Colors.White, 0.36));
        dictionary["AccentButtonBorderBrushPressed"] = new SolidColorBrush(Mix(accentMaterialPressed, Avalonia.Media.Colors.White, 0.20));
        dictionary["AccentButtonBorderBrushDisabled"] = dictionary["ButtonBorderBrushDisabled"];
        // Expander headers copy the button brushes for the same suffix; the empty suffix maps to
        // the resting face. Lookups such as "ButtonBorderBrush" + suffix need all four suffixed
        // button keys to exist, which the block above ensures.
        foreach (var suffix in new[] { "", "PointerOver", "Pressed", "Disabled" })
        {
            dictionary["ExpanderHeaderBackground" + suffix] = suffix switch
            {
                "PointerOver" => actionHoverMaterialBrush,
                "Pressed" => actionPressedMaterialBrush,
                "Disabled" => dictionary["ButtonBackgroundDisabled"]!,
                _ => actionTopMaterialBrush
            };
            dictionary["ExpanderHeaderBorderBrush" + suffix] = dictionary["ButtonBorderBrush" + suffix]!;
            dictionary["ExpanderHeaderForeground" + suffix] = dictionary["ButtonForeground" + suffix]!;
            dictionary["ExpanderChevronBackground" + suffix] = Avalonia.Media.Brushes.Transparent;
            dictionary["ExpanderChevronBorderBrush" + suffix] = Avalonia.Media.Brushes.Transparent;
            dictionary["ExpanderChevronForeground" + suffix] = dictionary["ButtonForeground" + suffix]!;
        }
        dictionary["ExpanderContentBackground"] = new SolidColorBrush(Mix(surface, Read("SurfaceAltBrush"), 0.18));
        dictionary["ExpanderContentBorderBrush"] = dictionary["FieldBorderBrush"]!;
        // Replaces the catalog's NavigationSelectedBrush with an accent mix over the shell color,
        // so selection follows the accent.
        dictionary["NavigationSelectedBrush"] = new SolidColorBrush(Mix(shell, accent, dark ? 0.22 : 0.16));
        dictionary["NavigationHoverBrush"] = new SolidColorBrush(Mix(shell, surface, dark ? 0.26 : 0.42));
        dictionary["NavigationSelectionBorderBrush"] = new SolidColorBrush(Mix(border, accent, dark ? 0.45 : 0.35));

        var icon = Read("ShellIconBrush");
        // ClassicSoftX badges are the flat icon color. SoftWorkspace and every remaining
        // non-metal, non-carbon style get the gold-to-green diagonal gradient.
        dictionary["NavigationBadgeBrush"] = metal
            ? MetalGradient(icon, dark, accent)
            : carbon
                ? MaterialGradient(
                    Mix(icon, Avalonia.Media.Colors.White, dark ? 0.06 : 0.24),
                    icon,
                    Mix(icon, accent, 0.1))
                : classic
                    ? new SolidColorBrush(icon)
                    : MaterialGradient(
                        Mix(icon, classicGold, 0.18),
                        icon,
                        Mix(icon, classicGreen, 0.15));
        var selectedBase = Mix(surface, accent, dark ? 0.30 : 0.22);
        // The selected badge has no ClassicSoftX branch, so ClassicSoftX also gets the
        // gold-to-green gradient over an accent-tinted surface.
        dictionary["NavigationBadgeSelectedBrush"] = metal
            ? MetalGradient(selectedBase, dark, accent)
            : carbon
                ? MaterialGradient(Mix(selectedBase, Avalonia.Media.Colors.White, dark ? 0.06 : 0.20), selectedBase, Mix(selectedBase, accent, 0.035))
                : MaterialGradient(Mix(selectedBase, classicGold, 0.20), selectedBase, Mix(selectedBase, classicGreen, 0.14));
        dictionary["NavigationBadgeEdgeBrush"] = new SolidColorBrush(Mix(border, surface, 0.45));
    }

    /// <summary>
    /// Vertical five-stop gradient: a lighter top band, a faint accent at 0.50, a slight darkening
    /// at 0.78 and a lighter bottom edge. Every stop is a small Mix of the given color, so the
    /// result stays close to it.
    /// </summary>
    private static Avalonia.Media.LinearGradientBrush MetalGradient(
        Avalonia.Media.Color surface,
        bool dark,
        Avalonia.Media.Color accent)
    {
        var brush = new Avalonia.Media.LinearGradientBrush
        {
            StartPoint = new RelativePoint(0.5, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0.5, 1, RelativeUnit.Relative)
        };
        brush.GradientStops.Add(new GradientStop(Mix(surface, Avalonia.Media.Colors.White, dark ? 0.08 : 0.36), 0));
        brush.GradientStops.Add(new GradientStop(Mix(surface, Avalonia.Media.Colors.White, dark ? 0.025 : 0.10), 0.22));
        brush.GradientStops.Add(new GradientStop(Mix(surface, accent, 0.025), 0.50));
        brush.GradientStops.Add(new GradientStop(Mix(surface, Avalonia.Media.Colors.Black, dark ? 0.025 : 0.035), 0.78));
        brush.GradientStops.Add(new GradientStop(Mix(surface, Avalonia.Media.Colors.White, dark ? 0.035 : 0.18), 1));
        return brush;
    }

    /// <summary>
    /// Diagonal three-stop gradient from top-left to bottom-right with the face color at 0.48. It
    /// uses the same stop layout as ControlFace, but on the diagonal.
    /// </summary>
    private static Avalonia.Media.LinearGradientBrush MaterialGradient(
        Avalonia.Media.Color top,
        Avalonia.Media.Color face,
        Avalonia.Media.Color bottom)
    {
        var brush = new Avalonia.Media.LinearGradientBrush
        {
            StartPoint = RelativePoint.TopLeft,
            EndPoint = RelativePoint.BottomRight
        };
        brush.GradientStops.Add(new GradientStop(top, 0));
        brush.GradientStops.Add(new GradientStop(face, 0.48));
        brush.GradientStops.Add(new GradientStop(bottom, 1));
        return brush;
    }

    /// <summary>
    /// Per-channel linear blend: amount 0 returns under and 1 returns over. Alpha is fixed at 255,
    /// so input alpha is dropped. Example: red 100 under 200 at 0.25 gives 125. Every caller here
    /// passes amounts from 0 to 1, which keeps channels within byte range.
    /// </summary>
    private static Avalonia.Media.Color Mix(Avalonia.Media.Color under, Avalonia.Media.Color over, double amount)
        => Avalonia.Media.Color.FromArgb(
            255,
            (byte)Math.Round(under.R + ((over.R - under.R) * amount)),
            (byte)Math.Round(under.G + ((over.G - under.G) * amount)),
            (byte)Math.Round(under.B + ((over.B - under.B) * amount)));

    /// <summary>
    /// Returns black or white by comparing the background's contrast ratio against each. Example:
    /// gray 128 linearizes to a luminance of about 0.216, giving about 5.32 against black and 3.95
    /// against white, so the result is black. A tie also goes to black.
    /// </summary>
    private static Avalonia.Media.Color ReadableInk(Avalonia.Media.Color background)
    {
        static double Linear(byte channel)
        {
            var value = channel / 255d;
            // Converts a gamma-encoded sRGB channel to linear light. The low segment is linear, so
            // tiny channel values avoid the power curve.
            return value <= 0.04045 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
        }

        var luminance = (0.2126 * Linear(background.R)) + (0.7152 * Linear(background.G)) + (0.0722 * Linear(background.B));
        // Black has luminance 0 and white 1, so these are the contrast ratios against those two
        // fixed ends.
        var darkContrast = (luminance + 0.05) / (0.05);
        var lightContrast = (1.05) / (luminance + 0.05);
        return darkContrast >= lightContrast ? Avalonia.Media.Colors.Black : Avalonia.Media.Colors.White;
    }

    /// <summary>
    /// Unlike Mix, Shade keeps the input alpha. Positive amounts lift channels toward 255 and
    /// negative amounts scale them toward 0, so an amount of -1 gives black and 1 gives white.
    /// </summary>
    public static Avalonia.Media.Color Shade(Avalonia.Media.Color c, double amount)
    {
        byte mix(byte v) => amount >= 0
            ? (byte)Math.Round(v + (255 - v) * amount)
            : (byte)Math.Round(v * (1 + amount));
        return Avalonia.Media.Color.FromArgb(c.A, mix(c.R), mix(c.G), mix(c.B));
    }

    /// <summary>
    /// Weights the raw gamma-encoded channels without the linearization used by ReadableInk and
    /// Contrast, giving a value from 0 to 1 (the weights sum to 1, so white gives exactly 1.0).
    /// </summary>
    public static double Luminance(Avalonia.Media.Color c)
        => (0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B) / 255.0;

    /// <summary>
    /// Sets fixed Heaven colors for the variant and ignores the accent. It builds vertical
    /// gradients through Gradient and small solid brushes through the local Brush helper.
    /// </summary>
    private static void ApplyHeavenLayers(Avalonia.Controls.ResourceDictionary dictionary, bool dark)
    {
        SolidColorBrush Brush(string value) => new(Avalonia.Media.Color.Parse(value));
        dictionary["ButtonBackground"] = Gradient(
            (dark ? "#3B648F" : "#FFFFFF", 0), (dark ? "#243D5D" : "#D4E7F7", 1));
        dictionary["ButtonBackgroundPointerOver"] = Gradient(
            (dark ? "#4476A5" : "#FFFFFF", 0), (dark ? "#2A4B71" : "#E2F1FC", 1));
        dictionary["ButtonBackgroundPressed"] = Brush(dark ? "#203D5F" : "#C9DFF2");
        dictionary["ButtonBorderBrush"] = Brush(dark ? "#6284A8" : "#A3BED5");
        dictionary["ButtonBorderBrushPointerOver"] = Brush(dark ? "#8BB7DE" : "#83AED1");
        dictionary["ButtonBorderBrushPressed"] = Brush(dark ? "#8BB7DE" : "#6998C1");
        dictionary["ButtonSatinShadow"] = Avalonia.Media.BoxShadows.Parse(
            dark
                ? "inset 0 1 0 0 #456078, 0 1 0 0 #0C1625, 0 4 5 0 #40000000"
                : "inset 0 1 0 0 #FFFFFF, 0 1 0 0 #A9B8C8, 0 4 5 0 #25324358, -1 -1 2 0 #C0FFFFFF");
        // Hover reuses the same shadow value, so pointer-over shows no change in shadow.
        dictionary["ButtonHoverShadow"] = dictionary["ButtonSatinShadow"];
        dictionary["AccentButtonBackground"] = Gradient(
            ("#5AC8FA", 0), ("#2279BC", 0.2), ("#125BB2", 0.55), ("#123D91", 1));
        dictionary["AccentButtonBackgroundPointerOver"] = Gradient(
            ("#68D5FF", 0), ("#2279BC", 0.2), ("#1764BC", 0.55), ("#1246A3", 1));
        dictionary["AccentButtonBackgroundPressed"] = Gradient(
            ("#2279BC", 0), ("#125BB2", 0.35), ("#0B2D70", 1));
        dictionary["AccentButtonSatinShadow"] = Avalonia.Media.BoxShadows.Parse(
            dark
                ? "inset 0 1 0 0 #A1E4FF, 0 1 0 0 #081D45, 0 5 9 0 #55040D23"
                : "inset 0 1 0 0 #CEEDFF, 0 1 0 0 #15386C, 0 5 9 0 #29365380");
        // Toggle and switch states mirror the Heaven button and accent button brushes for the
        // resting, pointer-over and pressed states. The Disabled toggle entries keep the values
        // set by ApplyNeumorphicLayers.
        foreach (var state in new[] { "", "PointerOver", "Pressed" })
        {
            dictionary["AccentButtonForeground" + state] = Avalonia.Media.Brushes.White;
            dictionary["AccentButtonBorderBrush" + state] = Brush("#8CD9FF");
            // These reads depend on ButtonBackground and ButtonBorderBrush being set for all three
            // suffixes above. The accent border they copy was written one line earlier in the same
            // iteration.
            dictionary["ToggleButtonBackground" + state] = dictionary["ButtonBackground" + state]!;
            dictionary["ToggleButtonBorderBrush" + state] = dictionary["ButtonBorderBrush" + state]!;
            dictionary["ToggleButtonBackgroundChecked" + state] = dictionary["AccentButtonBackground" + state]!;
            dictionary["ToggleButtonBorderBrushChecked" + state] = dictionary["AccentButtonBorderBrush" + state]!;
            dictionary["ToggleButtonForegroundChecked" + state] = Avalonia.Media.Brushes.White;
            dictionary["ToggleSwitchFillOn" + state] = Brush("#1556A7");
            dictionary["ToggleSwitchStrokeOn" + state] = Brush("#8CD9FF");
            dictionary["ToggleSwitchKnobFillOn" + state] = Avalonia.Media.Brushes.White;
        }
        dictionary["NavigationSelectedBrush"] = Gradient(
            (dark ? "#335A85" : "#F7FCFF", 0), (dark ? "#243F61" : "#CDE5F8", 1));
        dictionary["NavigationSelectionBorderBrush"] = Brush(dark ? "#668DB7" : "#88B6DA");
        // Card and home fills reuse the SurfaceBrush object, so a custom surface color flows into
        // them. HomeDropShadow copies the CardShadow value parsed just above.
        dictionary["CardMaterialBrush"] = dictionary["SurfaceBrush"]!;
        dictionary["CardShadow"] = Avalonia.Media.BoxShadows.Parse(
            dark ? "0 1 0 0 #35506E, 0 10 25 0 #24000000" : "inset 0 1 0 0 #FFFFFF, 0 8 22 0 #16304464");
        dictionary["HomeWelcomeBrush"] = dictionary["SurfaceBrush"]!;
        dictionary["HomeDropBrush"] = dictionary["SurfaceBrush"]!;
        dictionary["HomeDropShadow"] = dictionary["CardShadow"]!;
    }

    /// <summary>
    /// Runs for every style and builds relief from a light highlight above each face and a darker
    /// depth shadow below it. ClassicSoftX gets flatter versions: no field or drop insets and
    /// single-layer card shadows.
    /// </summary>
    private static void ApplyNeumorphicLayers(
        Avalonia.Controls.ResourceDictionary dictionary,
        ThemeInterfaceStyle style,
        bool dark,
        Avalonia.Media.Color accent)
    {
        // Same rule as in ApplyMaterialLayers: each key read must already hold a solid brush.
        Avalonia.Media.Color Read(string key) => ((ISolidColorBrush)dictionary[key]!).Color;
        var surface = Read("SurfaceBrush");
        var page = Read("PageBrush");
        var ink = Read("TextPrimaryBrush");
        var border = Read("SubtleBorderBrush");
        var classic = style == ThemeInterfaceStyle.ClassicSoftX;

        // Neumorphism builds relief from offset highlights plus a depth shadow.
        var control = Mix(surface, Read("SurfaceAltBrush"), dark ? 0.60 : 0.72);
        // The control base mixes surface toward SurfaceAlt (72% in light, 60% in dark). Its top
        // stop is 94% white in light mode, and its bottom stop is only slightly darker, so the
        // face reads as lit from above.
        var controlTop = Mix(control, Avalonia.Media.Colors.White, dark ? 0.13 : 0.94);
        var controlBottom = Mix(control, Avalonia.Media.Colors.Black, dark ? 0.06 : 0.015);
        var controlBrush = ControlFace(controlTop, Mix(control, surface, dark ? 0.07 : 0.32), controlBottom);
        var border3d = new SolidColorBrush(Mix(border, surface, dark ? 0.12 : 0.3));
        var shadow = Mix(border, Avalonia.Media.Colors.Black, dark ? 0.50 : 0.10);
        // Depth and highlight are ARGB color strings placed into the shadow texts below.
        var depth = dark ? "#6B060B15" : "#35212F49";
        var highlight = dark ? "#243E526A" : "#DEFFFFFF";
        dictionary["ButtonBackground"] = controlBrush;
        dictionary["ButtonBackgroundPointerOver"] = ControlFace(
            Mix(controlTop, accent, 0.055),
            Mix(control, accent, dark ? 0.11 : 0.07),
            Mix(controlBottom, accent, 0.06));
        dictionary["ButtonBackgroundPressed"] = new SolidColorBrush(Mix(control, accent, dark ? 0.18 : 0.12));
        dictionary["ButtonBorderBrush"] = border3d;
        dictionary["ButtonBorderBrushPointerOver"] = new SolidColorBrush(Mix(border, accent, 0.60));
        dictionary["ButtonBorderBrushPressed"] = new SolidColorBrush(Mix(border, accent, 0.72));
        // Non-classic buttons gain a fourth shadow offset up and left, which adds an upper-left
        // highlight to the relief.
        dictionary["ButtonSatinShadow"] = Avalonia.Media.BoxShadows.Parse(
            classic
                ? $"inset 0 1 0 0 {highlight}, 0 1 0 0 {shadow}, 0 2 3 0 {depth}"
                : $"inset 0 1 0 0 {highlight}, 0 1 0 0 {shadow}, 0 3 4 0 {depth}, -1 -1 3 0 {(dark ? "#254D6684" : "#BFFFFFFF")}");
        dictionary["ButtonHoverShadow"] = dictionary["ButtonSatinShadow"];
        // The pressed state swaps the raised shadows for inset ones, so the face appears pushed
        // in.
        dictionary["ButtonPressedShadow"] = Avalonia.Media.BoxShadows.Parse($"inset 1 2 3 0 {(dark ? "#90070C15" : "#40212F49")}, inset -1 -1 1 0 {highlight}");
        // ClassicSoftX passes "none" here, so its fields have no inset shadow.
        dictionary["FieldInsetShadow"] = Avalonia.Media.BoxShadows.Parse(classic
            ? "none"
            : $"inset 1 2 3 0 {(dark ? "#90070C15" : "#28212F49")}, inset -1 -1 1 0 {highlight}");
        dictionary["FieldMaterialBrush"] = new SolidColorBrush(control);
        dictionary["FieldBorderBrush"] = new SolidColorBrush(Mix(border, accent, 0.13));
        dictionary["ButtonFocusShadow"] = Avalonia.Media.BoxShadows.Parse($"0 0 0 2 {page}, 0 0 0 4 {ink}");

        // The accent button keeps raised relief; its face is adjusted for readable text contrast.
        var primary = AccessibleFace(accent);
        // Each state face comes from AccessibleFace, which adjusts every gradient stop toward
        // contrast 4.6 with the ink chosen for that state's color.
        var primaryPointer = AccessibleFace(Mix(accent, Avalonia.Media.Colors.Black, 0.06));
        var primaryPressed = AccessibleFace(Mix(accent, Avalonia.Media.Colors.Black, 0.13));
        var primaryShadow = Mix(accent, Avalonia.Media.Colors.Black, 0.48);
        var primaryHighlight = Mix(accent, Avalonia.Media.Colors.White, dark ? 0.62d : 0.52d);
        dictionary["AccentButtonSatinShadow"] = Avalonia.Media.BoxShadows.Parse(
            $"inset 0 1 0 0 {primaryHighlight}, 0 1 0 0 {primaryShadow}, 0 3 4 0 {depth}");
        // Each tuple pairs a state suffix with its face. All three states share one border color:
        // the accent mixed 38% toward white.
        foreach (var (state, face) in new[] { ("", primary), ("PointerOver", primaryPointer), ("Pressed", primaryPressed) })
        {
            dictionary["AccentButtonBackground" + state] = face.Brush;
            dictionary["AccentButtonForeground" + state] = new SolidColorBrush(face.Ink);
            dictionary["AccentButtonBorderBrush" + state] = new SolidColorBrush(Mix(accent, Avalonia.Media.Colors.White, 0.38));
        }

        // Starts from the accent and moves it 7.5% per step toward the ink readable on the control
        // face, until the contrast reaches 4.6 or 40 steps pass. After 40 steps only about 4.4% of
        // the accent remains (0.925^40). If the contrast is still below 4.5, the ink itself is
        // used.
        var accentStrong = accent;
        var accentInk = ReadableInk(control);
        for (var i = 0; Contrast(accentStrong, control) < 4.6 && i < 40; i++)
        {
            accentStrong = Mix(accentStrong, accentInk, 0.075);
        }
        if (Contrast(accentStrong, control) < 4.5)
        {
            accentStrong = accentInk;
        }
        dictionary["AccentStrongBrush"] = new SolidColorBrush(accentStrong);

        // Expander headers get their own faces here, but Disabled borrows ButtonBackgroundDisabled
        // from ApplyMaterialLayers. Only the pointer-over and pressed states borrow button
        // borders; the others use FieldBorderBrush.
        foreach (var state in new[] { "", "PointerOver", "Pressed", "Disabled" })
        {
            dictionary["ExpanderHeaderBackground" + state] = state switch
            {
                "PointerOver" => new SolidColorBrush(Mix(surface, accent, dark ? 0.12 : 0.055)),
                "Pressed" => new SolidColorBrush(Mix(surface, accent, 0.10)),
                "Disabled" => dictionary["ButtonBackgroundDisabled"]!,
                _ => ControlFace(Mix(surface, Avalonia.Media.Colors.White, dark ? 0.045 : 0.24), Mix(surface, page, 0.14), Mix(surface, page, 0.24))
            };
            dictionary["ExpanderHeaderBorderBrush" + state] = state is "PointerOver" or "Pressed"
                ? dictionary["ButtonBorderBrush" + state]!
                : dictionary["FieldBorderBrush"]!;
            dictionary["ComboBoxBackground" + state] = state == "Disabled"
                ? dictionary["ButtonBackgroundDisabled"]!
                : dictionary["FieldMaterialBrush"]!;
            dictionary["ComboBoxBorderBrush" + state] = state is "PointerOver" or "Pressed"
                ? dictionary["ButtonBorderBrush" + state]!
                : dictionary["FieldBorderBrush"]!;
            dictionary["ComboBoxForeground" + state] = dictionary["ButtonForeground" + state]!;
        }

        // Text inputs use the field face and border. Focused uses AccentStrongBrush, so this loop
        // must follow the contrast adjustment above.
        foreach (var state in new[] { "", "PointerOver", "Focused", "Disabled" })
        {
            dictionary["TextControlForeground" + state] = state == "Disabled"
                ? dictionary["TextSecondaryBrush"]!
                : dictionary["TextPrimaryBrush"]!;
            dictionary["TextControlPlaceholderForeground" + state] = dictionary["TextSecondaryBrush"]!;
            dictionary["TextControlBackground" + state] = state == "Disabled"
                ? dictionary["ButtonBackgroundDisabled"]!
                : dictionary["FieldMaterialBrush"]!;
            dictionary["TextControlBorderBrush" + state] = state == "Focused"
                ? dictionary["AccentStrongBrush"]!
                : dictionary["FieldBorderBrush"]!;
        }
        // Combo box text covers six states, including Focused and FocusedPressed. Every state
        // except Disabled uses primary text.
        foreach (var state in new[] { "", "PointerOver", "Pressed", "Focused", "FocusedPressed", "Disabled" })
        {
            dictionary["ComboBoxForeground" + state] = state == "Disabled"
                ? dictionary["TextSecondaryBrush"]!
                : dictionary["TextPrimaryBrush"]!;
            dictionary["ComboBoxPlaceHolderForeground" + state] = dictionary["TextSecondaryBrush"]!;
            dictionary["ComboBoxDropDownGlyphForeground" + state] = dictionary["TextPrimaryBrush"]!;
        }
        // Toggles copy the button brushes while unchecked and the accent button brushes while
        // checked or on. Disabled maps to the disabled button brushes or secondary text, which
        // ApplyMaterialLayers provides.
        foreach (var state in new[] { "", "PointerOver", "Pressed", "Disabled" })
        {
            var disabled = state == "Disabled";
            dictionary["ToggleButtonBackground" + state] = dictionary["ButtonBackground" + state]!;
            dictionary["ToggleButtonBorderBrush" + state] = dictionary["ButtonBorderBrush" + state]!;
            dictionary["ToggleButtonForeground" + state] = dictionary["ButtonForeground" + state]!;
            dictionary["ToggleButtonBackgroundChecked" + state] = disabled
                ? dictionary["ButtonBackgroundDisabled"]!
                : dictionary["AccentButtonBackground" + state]!;
            dictionary["ToggleButtonBorderBrushChecked" + state] = disabled
                ? dictionary["ButtonBorderBrushDisabled"]!
                : dictionary["AccentButtonBorderBrush" + state]!;
            dictionary["ToggleButtonForegroundChecked" + state] = disabled
                ? dictionary["TextSecondaryBrush"]!
                : dictionary["AccentButtonForeground" + state]!;
            dictionary["ToggleSwitchFillOff" + state] = disabled
                ? dictionary["ButtonBackgroundDisabled"]!
                : dictionary["FieldMaterialBrush"]!;
            dictionary["ToggleSwitchStrokeOff" + state] = dictionary["FieldBorderBrush"]!;
            dictionary["ToggleSwitchFillOn" + state] = disabled
                ? dictionary["ButtonBackgroundDisabled"]!
                : dictionary["AccentButtonBackground" + state]!;
            dictionary["ToggleSwitchStrokeOn" + state] = disabled
                ? dictionary["FieldBorderBrush"]!
                : dictionary["AccentButtonBorderBrush" + state]!;
            dictionary["ToggleSwitchKnobFillOff" + state] = disabled
                ? dictionary["TextSecondaryBrush"]!
                : dictionary["TextPrimaryBrush"]!;
            dictionary["ToggleSwitchKnobFillOn" + state] = disabled
                ? dictionary["TextSecondaryBrush"]!
                : dictionary["AccentButtonForeground" + state]!;
        }

        // Replaces the card shadow set by ApplyMaterialLayers for every style, with a
        // single-shadow version for ClassicSoftX.
        dictionary["CardShadow"] = Avalonia.Media.BoxShadows.Parse(
            classic
                ? dark ? "0 1 2 0 #30000000" : "0 1 2 0 #10212F49"
                : dark
                    ? "inset 0 1 0 0 #18496279, 0 2 3 0 #38070B13, 0 5 10 0 #28070B13"
                    : "inset 0 1 0 0 #D9FFFFFF, 0 2 2 0 #14212F49, 0 5 10 0 #14212F49");
        // Accent-tinted diagonal fills for the home welcome and drop areas. The drop area starts
        // from the control base, so it matches the field and button faces.
        dictionary["HomeWelcomeBrush"] = MaterialGradient(
            Mix(surface, accent, dark ? 0.18 : 0.10),
            surface,
            Mix(surface, accent, dark ? 0.10 : 0.045));
        dictionary["HomeDropBrush"] = MaterialGradient(
            Mix(control, accent, dark ? 0.13 : 0.075),
            Mix(control, accent, dark ? 0.06 : 0.025),
            control);
        dictionary["HomeDropBorderBrush"] = new SolidColorBrush(Mix(border, accent, 0.30));
        dictionary["HomeDropShadow"] = Avalonia.Media.BoxShadows.Parse(
            classic
                ? "none"
                : $"inset 2 3 5 0 {(dark ? "#A6070C15" : "#25212F49")}, inset -2 -2 3 0 {highlight}");
    }

    /// <summary>
    /// Chooses the ink once from the base accent, then pushes each of the three stops away from
    /// that ink by 3.5% per step, for at most 32 steps, until it reaches contrast 4.6. Example:
    /// with white ink, a stop too light for white text darkens toward black.
    /// </summary>
    private static (Avalonia.Media.ILinearGradientBrush Brush, Avalonia.Media.Color Ink) AccessibleFace(Avalonia.Media.Color accent)
    {
        var ink = ReadableInk(accent);
        var top = Mix(accent, Avalonia.Media.Colors.White, 0.14);
        var middle = accent;
        var bottom = Mix(accent, Avalonia.Media.Colors.Black, 0.18);
        var colors = new[] { top, middle, bottom };
        for (var index = 0; index < colors.Length; index++)
        {
            for (var step = 0; Contrast(ink, colors[index]) < 4.6 && step < 32; step++)
            {
                colors[index] = Mix(colors[index], ink == Avalonia.Media.Colors.White ? Avalonia.Media.Colors.Black : Avalonia.Media.Colors.White, 0.035);
            }
        }
        return (ControlFace(colors[0], colors[1], colors[2]), ink);
    }

    /// <summary>
    /// Vertical three-stop gradient with the middle color at 0.48, used for raised control faces.
    /// </summary>
    private static Avalonia.Media.LinearGradientBrush ControlFace(
        Avalonia.Media.Color top,
        Avalonia.Media.Color middle,
        Avalonia.Media.Color bottom)
    {
        var brush = new Avalonia.Media.LinearGradientBrush
        {
            StartPoint = new RelativePoint(0.5, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0.5, 1, RelativeUnit.Relative)
        };
        brush.GradientStops.Add(new GradientStop(top, 0));
        brush.GradientStops.Add(new GradientStop(middle, 0.48));
        brush.GradientStops.Add(new GradientStop(bottom, 1));
        return brush;
    }

    /// <summary>
    /// Symmetric contrast ratio between two colors' relative luminances. It ranges from 1 for equal
    /// luminance to 21 for black against white, since 1.05 / 0.05 = 21.
    /// </summary>
    private static double Contrast(Avalonia.Media.Color first, Avalonia.Media.Color second)
    {
        static double Linear(byte channel)
        {
            var value = channel / 255d;
            return value <= 0.04045 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
        }
        static double L(Avalonia.Media.Color color) =>
            0.2126 * Linear(color.R) + 0.7152 * Linear(color.G) + 0.0722 * Linear(color.B);
        var x = L(first);
        var y = L(second);
        return (Math.Max(x, y) + 0.05) / (Math.Min(x, y) + 0.05);
    }

    /// <summary>
    /// Builds a top-to-bottom gradient from color strings and offsets used as given. Each string
    /// goes through Color.Parse, so malformed text throws. A new stop collection replaces the
    /// brush's default one.
    /// </summary>
    internal static LinearGradientBrush Gradient(params (string Color, double Offset)[] stops)
    {
        var brush = new Avalonia.Media.LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative)
        };
        var gradients = new Avalonia.Media.GradientStops();
        foreach (var gradient in stops.Select(stop => new GradientStop(Avalonia.Media.Color.Parse(stop.Color), stop.Offset)))
        {
            gradients.Add(gradient);
        }
        brush.GradientStops = gradients;
        return brush;
    }

    /// <summary>
    /// Reads ShellNavigationWidth from the dictionary and adds the menu-size offset to it. Every
    /// call adds the offset again, so the call must follow a fresh width assignment, as it does in
    /// Apply.
    /// </summary>
    internal static void ApplyTypographyResources(
        Avalonia.Controls.IResourceDictionary res,
        ThemeSettings theme,
        string language,
        ThemeInterfaceStyle style)
    {
        // A language starting with "ko" in any case, such as "ko-KR", puts Korean before Chinese.
        // Every other language, including an empty string, puts Chinese first.
        var cjk = language.StartsWith("ko", StringComparison.OrdinalIgnoreCase)
            ? $"{Korean}, {Chinese}"
            : $"{Chinese}, {Korean}";
        var script = $"{Latin}, {Devanagari}, {cjk}, {SystemFallbacks}";
        // Body text leads with the bundled display face for Display, uses the fallback chain alone
        // for System, and leads with the bundled body face for Modern and any other value.
        var body = theme.FontStyle switch
        {
            InterfaceFontStyle.Display => $"avares://HexFile/Assets/Fonts/HeavenDisplay#Heaven Display, {script}",
            InterfaceFontStyle.System => script,
            _ => $"avares://HexFile/Assets/Fonts/Roboto#Roboto, {script}"
        };
        // Headings mirror the body rules: Modern leads with the bundled body face, System uses the
        // chain alone, and every other value leads with the display face.
        var display = theme.FontStyle switch
        {
            InterfaceFontStyle.Modern => $"avares://HexFile/Assets/Fonts/Roboto#Roboto, {script}",
            InterfaceFontStyle.System => script,
            _ => $"avares://HexFile/Assets/Fonts/HeavenDisplay#Heaven Display, {script}"
        };
        res["AppFontFamily"] = Avalonia.Media.FontFamily.Parse(body);
        res["HeadingFontFamily"] = Avalonia.Media.FontFamily.Parse(display);
        // Body and caption sizes are fixed for every style; only navigation text follows the user
        // setting.
        res["BodyFontSize"] = 16d;
        res["CaptionFontSize"] = 13.5d;
        // Stored unchanged. In the width rule below, size 20 on the default 230 column gives 246,
        // and size 14 on ClassicSoftX's 220 gives 188.
        res["NavigationFontSize"] = theme.MenuTextSize;
        // Navigation width grows 8 px for each point of menu text size above 18, from the style's
        // width that Apply set. There is no clamp, so very small sizes shrink the column.
        res["ShellNavigationWidth"] = new Avalonia.Controls.GridLength(((Avalonia.Controls.GridLength)res["ShellNavigationWidth"]!).Value + ((theme.MenuTextSize - 18d) * 8d));
        // Exactly one of the two navigation layout flags is true at a time.
        res["HeavenNavigationVisible"] = style == ThemeInterfaceStyle.Heaven;
        res["ClassicNavigationVisible"] = style != ThemeInterfaceStyle.Heaven;
        // Icon cells are 40 wide and 52 high for Heaven, and 60 by 60 for all other styles.
        res["NavigationIconCellWidth"] = new Avalonia.Controls.GridLength(style == ThemeInterfaceStyle.Heaven ? 40 : 60);
        res["NavigationIconCellHeight"] = style == ThemeInterfaceStyle.Heaven ? 52d : 60d;
        // These Heaven values replace the heading size, weight and section size written earlier in
        // Apply, so this call must come after that block.
        if (style == ThemeInterfaceStyle.Heaven)
        {
            res["HeadingFontSize"] = 30d;
            res["HeadingFontWeight"] = FontWeight.Bold;
            res["SectionFontSize"] = 18d;
        }
    }
}
