/*
 * Backs the toolbar page. The constructor fills the appearance editors from the library's current
 * appearance, lists the saved themes, and picks the layout and profile from the stored settings,
 * writing fields directly so loading saves nothing. Every appearance editor's change goes to
 * Changed, which builds a new appearance, makes it the library's current one and saves it; the
 * _loading flag stops this while Show fills the editors. Saved themes are kept apart: choosing one
 * runs Show and then Changed, and ShowThemes rebuilds the list. Profile, recipe and group edits
 * write through the store and then rebuild the chip lists in LoadRecipes.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.App.Controls;
using Pelritor.App.Services;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;

namespace Pelritor.App.ViewModels.Pages;

/// <summary>
/// The toolbar page: the quick menu's appearance and saved themes, the active profile and its
/// recipes, the groups, the menu layout and the drop dock. Every change is saved at once.
/// </summary>
public sealed partial class ToolbarPageViewModel : ObservableObject, IFitsWindowHeight
{
    private readonly UserDataStore _store;
    private readonly ILocalizer _loc;
    private readonly QuickMenuAppearanceLibrary _library;
    private readonly DropDockService _dock;
    private readonly AppearanceCapabilities _capabilities;
    // While the editors are filled from a model, their change reports are not saved back.
    private bool _loading;
    // The saved theme whose appearance the editors were last filled from; choosing it again keeps the edits.
    private string? _shownThemeId;

    /// <summary>
    /// Set only by Busy: true while its file work runs, and false again in its finally block even
    /// when the work fails.
    /// </summary>
    [ObservableProperty] private bool _appearanceBusy;
    [ObservableProperty] private bool _layeredAppearanceEnabled;
    [ObservableProperty] private double _baseOpacityPercent;
    [ObservableProperty] private double _textureIntensityPercent;
    [ObservableProperty] private double _menuTextSize;
    [ObservableProperty] private bool _desktopBlurEnabled;
    /// <summary>
    /// Set once in the constructor from the platform's capabilities; nothing on the page changes
    /// it.
    /// </summary>
    [ObservableProperty] private bool _nativeBackdropBlurSupported;
    [ObservableProperty] private double _backdropBlur;
    /// <summary>
    /// One choice per QuickMenuMotion value, in the enum's order, with a localized label and no
    /// hint.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<Choice<QuickMenuMotion>> _animationChoices;
    [ObservableProperty] private Choice<QuickMenuMotion> _selectedAnimation;
    [ObservableProperty] private double _animationDuration;
    [ObservableProperty] private double _animationIntensityPercent;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanManageAppearanceTheme))]
    private SavedMenuThemeChoice? _selectedAppearanceTheme;

    /// <summary>
    /// The theme name box; save and rename trim it, and ShowThemes(null) empties it.
    /// </summary>
    [ObservableProperty] private string _appearanceThemeName = "";
    [ObservableProperty] private string? _appearanceError;
    /// <summary>
    /// Set to a message after a theme is saved, deleted, exported or imported without error.
    /// </summary>
    [ObservableProperty] private string? _appearanceStatus;

    /// <summary>The appearance as saved, for the preview on the page.</summary>
    [ObservableProperty] private QuickMenuAppearance _previewAppearance;

    /// <summary>
    /// Rebuilt by LoadRecipes from ProfileRecipes, so the preview menu follows the chosen profile's
    /// order.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<DonutItem> _previewItems = [];

    [ObservableProperty] private ProfileItemViewModel? _selectedProfile;

    /// <summary>
    /// A change here re-evaluates whether AddRecipeCommand can run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddRecipeCommand))]
    private PaletteChip? _recipeToAdd;

    /// <summary>
    /// The stored layout must be one of the enum's values, because the constructor finds the choice
    /// with First.
    /// </summary>
    [ObservableProperty] private MenuLayoutChoice _selectedLayout;
    [ObservableProperty] private bool _dropDockEnabled;
    [ObservableProperty] private string? _dropDockError;

    public ToolbarPageViewModel(UserDataStore store, ILocalizer loc, SettingsExperienceService experience,
        QuickMenuAppearanceLibrary library, DropDockService dock, AppearanceCapabilities capabilities)
    {
        _store = store;
        _loc = loc;
        _library = library;
        _dock = dock;
        _capabilities = capabilities;
        Experience = experience;
        // Writing the backing fields skips the generated change hooks, so the constructor triggers
        // no saves.
        _nativeBackdropBlurSupported = capabilities.SupportsBackdropBlur;
        _animationChoices = Enum.GetValues<QuickMenuMotion>()
            .Select(motion => new Choice<QuickMenuMotion>(motion, loc["toolbar.animation." + motion.ToString().ToLowerInvariant()], ""))
            .ToList();
        // A placeholder until Show picks the choice that matches the current appearance's motion.
        _selectedAnimation = _animationChoices[0];
        // Show does not set the preview, and Changed does nothing while loading, so the preview
        // starts as the library's current appearance.
        _previewAppearance = library.Current;
        // IsCustomPalette and CanAddTextureLayer are computed from the lists, so their changes are
        // raised by hand whenever the lists change.
        CustomPaletteColors.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsCustomPalette));
        TextureLayers.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(CanAddTextureLayer));
            AddTextureLayerCommand.NotifyCanExecuteChanged();
        };
        // Runs with _loading set, so the setters' change hooks fill the editors without saving
        // anything back.
        Show(library.Current);
        // Starts with the unsaved entry listed, nothing chosen and the name box empty.
        ShowThemes(null);

        Layouts = Enum.GetValues<QuickMenuLayout>().Select(layout =>
        {
            var key = "toolbar.layout." + layout.ToString().ToLowerInvariant();
            return new MenuLayoutChoice(layout, loc[key], loc[key + ".detail"]);
        }).ToList();
        _selectedLayout = Layouts.First(choice => choice.Value == store.Settings.QuickMenuLayout);
        _dropDockEnabled = store.Settings.DropDock?.Enabled ?? false;
        // The dock's own Hide turns the setting off; the switch follows it.
        store.SettingsChanged += (_, _) => DropDockEnabled = store.Settings.DropDock?.Enabled ?? false;
        // Built once, so a profile added elsewhere appears only when the page is made again.
        Profiles = store.Profiles.Select(profile => new ProfileItemViewModel(profile, loc)).ToList();
        // Until one is chosen, the page shows the profile for every kind of file.
        _selectedProfile = Profiles.FirstOrDefault(item => item.Profile.Id == store.Settings.ActiveProfileId)
            ?? Profiles.FirstOrDefault(item => item.IsMixed) ?? Profiles.FirstOrDefault();
        // LoadRecipes reads SelectedProfile, so it has to run after the field above is set.
        LoadRecipes();
    }

    public SettingsExperienceService Experience { get; }

    public ObservableCollection<PaletteColorEditorViewModel> CustomPaletteColors { get; } = new();

    public bool IsCustomPalette => CustomPaletteColors.Count > 0;

    /// <summary>Why desktop blur is not offered: no see-through windows at all, or no blur behind them.</summary>
    public string NativeBackdropBlurStatus =>
        _loc[_capabilities.SupportsLayeredWindows ? "toolbar.appearance.no_blur" : "toolbar.appearance.no_layered"];

    public ObservableCollection<TextureLayerEditorViewModel> TextureLayers { get; } = new();

    /// <summary>
    /// AddTextureLayerCommand is disabled once the list reaches the appearance's layer limit.
    /// </summary>
    public bool CanAddTextureLayer => TextureLayers.Count < QuickMenuAppearance.MaxTextureLayers;

    /// <summary>A first entry without an id stands for a theme not saved yet.</summary>
    public ObservableCollection<SavedMenuThemeChoice> AppearanceThemes { get; } = new();

    /// <summary>
    /// False when nothing is chosen and for the unsaved entry, whose id is null.
    /// </summary>
    public bool CanManageAppearanceTheme => SelectedAppearanceTheme?.Id is not null;

    public IReadOnlyList<ProfileItemViewModel> Profiles { get; }

    /// <summary>The recipes and groups of the chosen profile, in the quick menu's order.</summary>
    public ObservableCollection<PaletteChip> ProfileRecipes { get; } = new();

    /// <summary>The recipes and groups the chosen profile does not offer yet.</summary>
    public ObservableCollection<PaletteChip> AvailableRecipes { get; } = new();

    public ObservableCollection<PaletteChip> Groups { get; } = new();

    public IReadOnlyList<MenuLayoutChoice> Layouts { get; }

    /// <summary>
    /// The generated setters run these hooks only when a value really changes; all of them go
    /// through Changed.
    /// </summary>
    partial void OnLayeredAppearanceEnabledChanged(bool value) => Changed();
    partial void OnBaseOpacityPercentChanged(double value) => Changed();
    partial void OnTextureIntensityPercentChanged(double value) => Changed();
    partial void OnMenuTextSizeChanged(double value) => Changed();
    partial void OnDesktopBlurEnabledChanged(bool value) => Changed();
    partial void OnBackdropBlurChanged(double value) => Changed();
    partial void OnSelectedAnimationChanged(Choice<QuickMenuMotion> value) => Changed();
    partial void OnAnimationDurationChanged(double value) => Changed();
    partial void OnAnimationIntensityPercentChanged(double value) => Changed();

    /// <summary>Fills the editors from an appearance, without saving.</summary>
    private void Show(QuickMenuAppearance appearance)
    {
        // The palette editors are given Changed too, so their reports during the fill are also
        // ignored.
        _loading = true;
        LayeredAppearanceEnabled = appearance.LayeredEnabled;
        CustomPaletteColors.Clear();
        foreach (var hex in appearance.Palette)
            CustomPaletteColors.Add(new PaletteColorEditorViewModel(hex, _loc["toolbar.appearance.invalid_color"], Changed));
        // The model keeps fractions and the sliders show percents: a base opacity of 0.85 shows as
        // 85, and Changed divides by 100 again.
        BaseOpacityPercent = appearance.BaseOpacity * 100;
        TextureIntensityPercent = appearance.TextureIntensity * 100;
        MenuTextSize = appearance.MenuTextSize;
        DesktopBlurEnabled = appearance.DesktopBlur;
        BackdropBlur = appearance.BackdropBlur;
        TextureLayers.Clear();
        foreach (var layer in appearance.Layers)
            TextureLayers.Add(LayerEditor(layer));
        // Matched by value, so the chosen item is one of AnimationChoices and the picker can show
        // it.
        SelectedAnimation = AnimationChoices.First(choice => choice.Value == appearance.Motion);
        AnimationDuration = appearance.AnimationDuration;
        AnimationIntensityPercent = appearance.AnimationIntensity * 100;
        // The flag is cleared before PlaceLayers and the error reset, so an error left from the
        // previous appearance goes away.
        _loading = false;
        PlaceLayers();
        AppearanceError = null;
    }

    /// <summary>Builds the appearance from the editors and, when every colour is valid, saves it for the quick menu.</summary>
    private void Changed()
    {
        if (_loading) return;
        // The first invalid palette colour blocks the save: a palette with "#12345" shows that
        // editor's error and leaves the library as it was.
        AppearanceError = CustomPaletteColors.FirstOrDefault(color => !color.IsValid)?.Error;
        if (AppearanceError is not null) return;
        // The preview and the library get the same new instance.
        _library.Current = PreviewAppearance = new QuickMenuAppearance
        {
            LayeredEnabled = LayeredAppearanceEnabled,
            Palette = CustomPaletteColors.Select(color => color.Hex.Trim()).ToList(),
            BaseOpacity = BaseOpacityPercent / 100,
            TextureIntensity = TextureIntensityPercent / 100,
            MenuTextSize = MenuTextSize,
            DesktopBlur = DesktopBlurEnabled,
            BackdropBlur = BackdropBlur,
            Layers = TextureLayers.Select(layer => layer.ToModel()).ToList(),
            Motion = SelectedAnimation.Value,
            AnimationDuration = AnimationDuration,
            AnimationIntensity = AnimationIntensityPercent / 100
        };
        // If the save fails, the new appearance stays current in memory and only the error is
        // shown; other exception types propagate.
        try
        {
            _library.Save();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            AppearanceError = _loc.Format("toolbar.appearance.file_failed", ex.Message);
        }
    }

    /// <summary>
    /// The editor is given callbacks so it can report its edits and ask to be moved or removed.
    /// </summary>
    private TextureLayerEditorViewModel LayerEditor(QuickMenuTextureLayer layer) =>
        new(layer, _loc["toolbar.appearance.texture_default"], _loc["toolbar.appearance.texture_imported"], Changed, MoveLayer, RemoveLayer);

    [RelayCommand(CanExecute = nameof(CanAddTextureLayer))]
    private void AddTextureLayer()
    {
        // The new layer starts with the model's default values and goes after the existing layers.
        TextureLayers.Add(LayerEditor(new QuickMenuTextureLayer()));
        PlaceLayers();
        Changed();
    }

    private void MoveLayer(TextureLayerEditorViewModel layer, int by)
    {
        // The offset has to keep the layer inside the list, because Move throws otherwise: a layer
        // at index 2 with by -1 moves to index 1.
        var from = TextureLayers.IndexOf(layer);
        TextureLayers.Move(from, from + by);
        PlaceLayers();
        Changed();
    }

    private void RemoveLayer(TextureLayerEditorViewModel layer)
    {
        TextureLayers.Remove(layer);
        PlaceLayers();
        Changed();
    }

    /// <summary>
    /// Each editor is told its index and the count: three layers get (0,3), (1,3) and (2,3). This
    /// has to run again after every add, move or remove.
    /// </summary>
    private void PlaceLayers()
    {
        for (var index = 0; index < TextureLayers.Count; index++)
            TextureLayers[index].SetPosition(index, TextureLayers.Count);
    }

    /// <summary>Copies a PNG or WebP into the data folder and gives it to the layer.</summary>
    public async Task ImportAppearanceTextureAsync(TextureLayerEditorViewModel layer, string path)
    {
        // The closure sets id on the worker thread; it is read only when Busy returns true, so it
        // is not null there.
        string? id = null;
        if (await Busy(() => id = QuickMenuAppearanceLibrary.ImportTexture(path)))
            layer.ReplaceTexture(id!);
    }

    /// <summary>Runs file work off the interface thread with the editor disabled; a failure is shown, not thrown.</summary>
    private async Task<bool> Busy(Action work)
    {
        // The flag is set on the calling thread; after the await the method resumes on the
        // captured context, so the error and the flag are set there as well.
        AppearanceBusy = true;
        try
        {
            await Task.Run(work);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException or JsonException)
        {
            AppearanceError = _loc.Format("toolbar.appearance.file_failed", ex.Message);
            return false;
        }
        finally
        {
            AppearanceBusy = false;
        }
    }

    /// <summary>
    /// Looks up the saved package by the chosen entry's id, or by a null id when no saved entry is
    /// chosen.
    /// </summary>
    private QuickMenuThemePackage? SelectedTheme() => _library.Themes.Find(theme => theme.Id == SelectedAppearanceTheme?.Id);

    /// <summary>Lists the saved themes with the one of this id chosen, keeping the editors as they are.</summary>
    private void ShowThemes(string? id)
    {
        // Recording the id first makes the selection below fall into the change hook's early
        // return, so the editors keep their values.
        _shownThemeId = id;
        if (id is null)
            AppearanceThemeName = "";
        AppearanceThemes.Clear();
        AppearanceThemes.Add(new SavedMenuThemeChoice(null, _loc["toolbar.appearance.new_theme"]));
        foreach (var theme in _library.Themes)
            AppearanceThemes.Add(new SavedMenuThemeChoice(theme.Id, theme.Name));
        // The id must belong to a listed theme, since First throws otherwise; the callers pass ids
        // of packages already in the library.
        SelectedAppearanceTheme = id is null ? null : AppearanceThemes.First(choice => choice.Id == id);
    }

    /// <summary>Choosing a saved theme shows its appearance; a list being rebuilt passes through no choice.</summary>
    partial void OnSelectedAppearanceThemeChanged(SavedMenuThemeChoice? value)
    {
        if (value is null) return;
        // The name box takes the chosen theme's name, or empties for the unsaved entry.
        AppearanceThemeName = value.Id is null ? "" : value.Name;
        // The unsaved entry and the theme already shown leave the editors alone, so edits are not
        // thrown away.
        if (value.Id is null || value.Id == _shownThemeId) return;
        _shownThemeId = value.Id;
        RestoreAppearanceTheme();
    }

    /// <summary>Saves the appearance into the chosen theme, or as a new theme when none is chosen.</summary>
    [RelayCommand]
    private void SaveAppearanceTheme()
    {
        // A blank name gives a new theme a default name and leaves an existing theme's name as it
        // is.
        var name = AppearanceThemeName.Trim();
        if (SelectedTheme() is not { } theme)
        {
            // The default name is numbered from the count: with two saved themes, the new one is
            // formatted with 3.
            theme = new QuickMenuThemePackage { Name = name.Length > 0 ? name : _loc.Format("toolbar.appearance.theme_default_name", _library.Themes.Count + 1) };
            _library.Themes.Add(theme);
        }
        else if (name.Length > 0)
            theme.Name = name;
        // A clone, not the current object, so later edits of the current appearance do not change
        // the saved theme.
        theme.Appearance = _library.Current.Clone();
        SaveThemes(theme.Id, "toolbar.appearance.theme_saved", theme.Name);
    }

    /// <summary>Saves the appearance as a copy of the chosen theme.</summary>
    [RelayCommand]
    private void DuplicateAppearanceTheme()
    {
        if (SelectedTheme() is not { } original) return;
        // Only the name comes from the original; the copy takes the editors' current appearance,
        // not the original's saved one.
        var copy = new QuickMenuThemePackage { Name = _loc.Format("toolbar.appearance.copy_name", original.Name), Appearance = _library.Current.Clone() };
        _library.Themes.Add(copy);
        SaveThemes(copy.Id, "toolbar.appearance.theme_saved", copy.Name);
    }

    [RelayCommand]
    private void RenameAppearanceTheme()
    {
        // A blank name leaves the theme as it is and shows no message.
        if (SelectedTheme() is not { } theme || AppearanceThemeName.Trim().Length == 0) return;
        theme.Name = AppearanceThemeName.Trim();
        SaveThemes(theme.Id, "toolbar.appearance.theme_saved", theme.Name);
    }

    /// <summary>Gives up the edits made since the chosen theme was saved.</summary>
    [RelayCommand]
    private void RestoreAppearanceTheme()
    {
        if (SelectedTheme() is not { } theme) return;
        // The clone keeps the stored package untouched while the editors change; Show does not
        // save, so Changed follows to make the appearance current.
        Show(theme.Appearance.Clone());
        Changed();
    }

    [RelayCommand]
    private async Task DeleteAppearanceTheme()
    {
        if (SelectedTheme() is not { } theme) return;
        // The theme is removed in memory even when the save fails; the message shows only on
        // success, and the list is rebuilt either way with nothing chosen.
        _library.Themes.Remove(theme);
        if (await Busy(_library.Save))
            AppearanceStatus = _loc.Format("toolbar.appearance.theme_deleted", theme.Name);
        ShowThemes(null);
    }

    [RelayCommand]
    private void RestoreAppearanceDefaults()
    {
        Show(new QuickMenuAppearance());
        Changed();
    }

    /// <summary>
    /// Saves on the calling thread, unlike Busy. The list is rebuilt with the theme chosen even
    /// when the save fails, since the theme is already in the library's list.
    /// </summary>
    private void SaveThemes(string id, string statusKey, string name)
    {
        try
        {
            _library.Save();
            AppearanceStatus = _loc.Format(statusKey, name);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            AppearanceError = _loc.Format("toolbar.appearance.file_failed", ex.Message);
        }
        ShowThemes(id);
    }

    /// <summary>Writes the chosen theme, as saved, to a theme file with its textures.</summary>
    public async Task ExportAppearanceThemeAsync(string path)
    {
        // Does nothing when no saved theme is chosen, and exports the theme as it was saved, not
        // the unsaved edits.
        if (SelectedTheme() is { } theme && await Busy(() => QuickMenuAppearanceLibrary.Export(theme, path)))
            AppearanceStatus = _loc.Format("toolbar.appearance.exported", theme.Name, path);
    }

    /// <summary>Adds the theme of a theme file to the saved themes and shows it.</summary>
    public async Task ImportAppearanceThemeAsync(string path)
    {
        QuickMenuThemePackage? theme = null;
        // The import and the save both run on the worker; if either throws, the error is shown and
        // nothing else changes on the page.
        if (!await Busy(() =>
            {
                theme = _library.Import(path);
                _library.Save();
            }))
            return;
        // Show and Changed come before ShowThemes, which records the id first, so choosing the
        // theme does not restore it a second time.
        Show(theme!.Appearance.Clone());
        Changed();
        ShowThemes(theme.Id);
        AppearanceStatus = _loc.Format("toolbar.appearance.imported", theme.Name);
    }

    partial void OnSelectedProfileChanged(ProfileItemViewModel? value)
    {
        // With no profile chosen, the stored active profile is cleared.
        _store.Settings.ActiveProfileId = value?.Profile.Id;
        _store.SaveSettings();
        LoadRecipes();
    }

    [RelayCommand(CanExecute = nameof(CanAddRecipe))]
    private void AddRecipe()
    {
        // CanAddRecipe guarantees both values; the id goes last, so the recipe ends up last in the
        // menu.
        SelectedProfile!.Profile.PresetIds.Add(RecipeToAdd!.PresetId);
        _store.SaveProfiles();
        LoadRecipes();
    }

    private bool CanAddRecipe() => RecipeToAdd is not null && SelectedProfile is not null;

    [RelayCommand]
    private void RemoveRecipe(PaletteChip chip)
    {
        // Profiles are saved even when no profile is chosen.
        SelectedProfile?.Profile.PresetIds.Remove(chip.PresetId);
        _store.SaveProfiles();
        LoadRecipes();
    }

    private void LoadRecipes()
    {
        var offered = SelectedProfile?.Profile.PresetIds ?? [];
        ProfileRecipes.Clear();
        // Ids whose preset FindPreset does not return get no chip but stay in the profile.
        foreach (var preset in offered.Select(_store.FindPreset).OfType<Preset>())
            ProfileRecipes.Add(Chip(preset));
        AvailableRecipes.Clear();
        // Groups count as recipes here too, while the Groups list below does not depend on the
        // profile.
        foreach (var preset in _store.Presets.Where(preset => !offered.Contains(preset.Id)))
            AvailableRecipes.Add(Chip(preset));
        Groups.Clear();
        foreach (var preset in _store.Presets.Where(preset => preset.IsGroup))
            Groups.Add(Chip(preset));
        // Lets the profile item update its own text after its recipes changed.
        SelectedProfile?.Refresh(_loc);
        PreviewItems = ProfileRecipes.Select(chip => new DonutItem { Id = chip.PresetId, Label = chip.Label, Caption = chip.Caption }).ToList();
    }

    /// <summary>
    /// A group's caption counts its sub-presets, for example 3; a recipe's caption is the name of
    /// its target format.
    /// </summary>
    private PaletteChip Chip(Preset preset) => new(preset.Id, _loc.DisplayName(preset), preset.IsGroup
        ? _loc.Format("quickmenu.group_caption", preset.SubPresetIds.Count)
        : FormatLabels.NameOf(_loc, preset.TargetFormat));

    /// <summary>The group behind a chip, or a new group when there is no chip, with its editor.</summary>
    public (Preset Group, GroupEditorViewModel Editor) EditGroup(PaletteChip? chip)
    {
        // A new group is not in the store until KeepGroup adds it; a chip is expected to name a
        // preset that still exists.
        var group = chip is null ? new Preset { Kind = PresetKind.Group, TargetFormat = "group" } : _store.FindPreset(chip.PresetId)!;
        return (group, new GroupEditorViewModel(group, _store, _loc, isNew: chip is null));
    }

    /// <summary>Keeps what the group editor did: a new group joins the recipes and the chosen profile; all is saved.</summary>
    public void KeepGroup(Preset group, GroupEditorViewModel editor)
    {
        // A new group is added only if it was not deleted in the editor; existing groups were
        // changed in place, so presets and profiles are saved in every case.
        if (editor.IsNew && !editor.Deleted)
        {
            _store.Presets.Add(group);
            SelectedProfile?.Profile.PresetIds.Add(group.Id);
        }
        _store.SavePresets();
        _store.SaveProfiles();
        LoadRecipes();
    }

    partial void OnSelectedLayoutChanged(MenuLayoutChoice value)
    {
        _store.Settings.QuickMenuLayout = value.Value;
        _store.SaveSettings();
    }

    partial void OnDropDockEnabledChanged(bool value)
    {
        // The dock's error is read back after each switch, so a failure shows beside it.
        _dock.SetEnabled(value);
        DropDockError = _dock.Error;
    }
}
