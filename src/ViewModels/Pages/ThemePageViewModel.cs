using System.Text.RegularExpressions;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.App.Controls;
using Pelritor.App.Services;
using Pelritor.Core.Localization;
using Pelritor.Core.Settings;

namespace Pelritor.App.ViewModels.Pages;

/// <summary>
/// The theme page: every choice is written to the theme settings and saved at once, and the saved
/// settings are applied to the whole program by the application.
/// </summary>
public sealed partial class ThemePageViewModel : ObservableObject
{
    /// <summary>
    /// The styles in the picker's words, with their string key and preview colour. Tahoe's colour
    /// is the face of Heaven's accent buttons; the others are the catalog's selection colour of
    /// the variant their preview shows.
    /// </summary>
    private static readonly (ThemeInterfaceStyle Style, string Key, string Color)[] Styles =
    [
        (ThemeInterfaceStyle.WorkshopLight, "workshop", "#B8D6E6"),
        (ThemeInterfaceStyle.Arbutus, "arbutus", "#D7EAFD"),
        (ThemeInterfaceStyle.Cotton, "cotton", "#CDB8EF"),
        (ThemeInterfaceStyle.Frost, "frost", "#BCC9D8"),
        (ThemeInterfaceStyle.Nord, "nord", "#315371"),
        (ThemeInterfaceStyle.Tahoe, "tahoe", "#2279BC"),
        (ThemeInterfaceStyle.Water, "water", "#CFDCEB"),
        (ThemeInterfaceStyle.Fog, "fog", "#4A4133"),
        (ThemeInterfaceStyle.Willow, "willow", "#AFD0E9"),
        (ThemeInterfaceStyle.Sapphire, "sapphire", "#294F83")
    ];

    private readonly UserDataStore _store;
    private readonly ILocalizer _loc;

    [ObservableProperty] private InterfaceStyleChoice? _selectedInterfaceStyle;
    [ObservableProperty] private Choice<ThemeMode>? _selectedThemeMode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreviewButtonColor))]
    private string _accentHex;

    /// <summary>Says why the typed accent was not taken; null while it is a colour.</summary>
    [ObservableProperty] private string? _accentHexError;

    [ObservableProperty] private double _cornerRadius;
    [ObservableProperty] private bool _reduceMotion;

    public ThemePageViewModel(UserDataStore store, ILocalizer loc, SettingsExperienceService experience, RadialController radial)
    {
        _store = store;
        _loc = loc;
        Experience = experience;
        InterfaceStyles = Styles
            .Select(style => new InterfaceStyleChoice(style.Style, loc["theme.interface." + style.Key],
                loc["theme.interface." + style.Key + "_hint"], Color.Parse(style.Color)))
            .ToList();
        ThemeModes = Enum.GetValues<ThemeMode>()
            .Select(mode => new Choice<ThemeMode>(mode, loc["theme.mode." + mode.ToString().ToLowerInvariant()], ""))
            .ToList();
        // The preview shows the quick menu the user would get for three photos.
        PreviewItems = radial.ItemsFor(["photo-1.jpg", "photo-2.jpg", "photo-3.jpg"]);

        // The fields are set directly, so loading the page saves nothing.
        var theme = Theme;
        _selectedInterfaceStyle = InterfaceStyles.FirstOrDefault(choice => choice.Value == theme.InterfaceStyle);
        _selectedThemeMode = ThemeModes.FirstOrDefault(choice => choice.Value == theme.Mode);
        _accentHex = theme.Accent ?? "";
        _cornerRadius = theme.CornerRadius;
        _reduceMotion = theme.ReduceMotion;
    }

    public SettingsExperienceService Experience { get; }

    public IReadOnlyList<InterfaceStyleChoice> InterfaceStyles { get; }

    public IReadOnlyList<Choice<ThemeMode>> ThemeModes { get; }

    public IReadOnlyList<Color> AccentColors { get; } = ThemeService.Swatches.Select(Color.Parse).ToList();

    public IReadOnlyList<DonutItem> PreviewItems { get; }

    /// <summary>The quick menu is painted solid, so its preview is too.</summary>
    public DonutFinish PreviewFinish => DonutFinish.Solid;

    /// <summary>The accent, which the quick menu paints its buttons with.</summary>
    public Color PreviewButtonColor => Color.TryParse(Theme.Accent, out var accent) ? accent : Color.Parse("#7F77DD");

    private ThemeSettings Theme => _store.Settings.Theme;

    [RelayCommand]
    private void SelectAccent(Color color) => AccentHex = $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    partial void OnSelectedInterfaceStyleChanged(InterfaceStyleChoice? value)
    {
        if (value is null) return;
        Theme.InterfaceStyle = value.Value;
        _store.SaveSettings();
    }

    partial void OnSelectedThemeModeChanged(Choice<ThemeMode>? value)
    {
        if (value is null) return;
        Theme.Mode = value.Value;
        _store.SaveSettings();
    }

    /// <summary>Text that is not a #RRGGBB colour leaves the theme as it is.</summary>
    partial void OnAccentHexChanged(string value)
    {
        var valid = Regex.IsMatch(value.Trim(), "^#[0-9A-Fa-f]{6}$");
        AccentHexError = valid ? null : _loc["theme.custom_color_invalid"];
        if (!valid) return;
        Theme.Accent = value.Trim();
        _store.SaveSettings();
    }

    partial void OnCornerRadiusChanged(double value)
    {
        Theme.CornerRadius = value;
        _store.SaveSettings();
    }

    partial void OnReduceMotionChanged(bool value)
    {
        Theme.ReduceMotion = value;
        _store.SaveSettings();
    }
}
