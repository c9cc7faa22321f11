/*
 * Holds editable copies of a preset's fields, filled once in the constructor, and writes them back
 * only through Apply, which first requires CanSave. The OnPropertyChanged override ties the fields
 * together. A target format change re-raises the format flags, and picking a watermark template
 * copies its text. A change to any property whose name starts with "Watermark" re-raises
 * WatermarkError, and every change re-raises CanSave. Watermark fields move between the editor and
 * WatermarkOptions through GetWatermarkDraft and SetWatermarkDraft, so WatermarkError validates
 * exactly the object Apply stores.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;

namespace Pelritor.App.ViewModels;

/// <summary>
/// Edits a copy of a preset's fields; <see cref="Apply"/> writes them back into the preset. Every
/// watermark field's name starts with "Watermark", which the watermark studio listens for.
/// </summary>
public sealed partial class PresetEditorViewModel : ObservableObject
{
    /// <summary>The formats the converters make.</summary>
    private static readonly string[] Targets = ["jpg", "png", "webp", "tiff", "pdf", "zip", "mp4", "mp3", "docx", "odt"];

    /// <summary>
    /// The preset being edited; nothing is written to it until Apply succeeds.
    /// </summary>
    private readonly Preset _preset;
    private readonly ILocalizer _loc;

    [ObservableProperty] private string _name;
    /// <summary>
    /// Always an entry of TargetFormats, since the constructor takes it from that list.
    /// </summary>
    [ObservableProperty] private Choice<string> _targetFormat;
    [ObservableProperty] private double _quality;
    [ObservableProperty] private bool _useCustomFolder;
    [ObservableProperty] private string _customFolder;
    [ObservableProperty] private Choice<ConflictPolicy> _conflict;
    [ObservableProperty] private bool _mergePdf;
    [ObservableProperty] private bool _multiPageTiff;
    [ObservableProperty] private bool _oneArchive;

    [ObservableProperty] private bool _watermarkEnabled;
    /// <summary>
    /// Null until a template is picked. Picking one only overwrites WatermarkText; the template
    /// itself is never stored in the preset.
    /// </summary>
    [ObservableProperty] private Choice<string>? _watermarkTemplate;
    [ObservableProperty] private string _watermarkText = "";
    [ObservableProperty] private string _watermarkLogoPath = "";
    [ObservableProperty] private string _watermarkFontFamily = "";
    [ObservableProperty] private string _watermarkColor = "";
    [ObservableProperty] private bool _watermarkUseRelativeSize;
    [ObservableProperty] private double _watermarkRelativeSize;
    [ObservableProperty] private double _watermarkFontSize;
    [ObservableProperty] private double _watermarkOpacity;
    [ObservableProperty] private double _watermarkRotation;
    [ObservableProperty] private Choice<WatermarkPosition> _watermarkPosition;
    [ObservableProperty] private double _watermarkMargin;
    [ObservableProperty] private bool _watermarkTile;

    public PresetEditorViewModel(Preset preset, ILocalizer loc)
    {
        _preset = preset;
        _loc = loc;
        // A preset whose format is not among the targets, for example "gif", gets that format
        // appended as an extra choice. This way the First lookup below always finds it.
        TargetFormats = Targets.Contains(preset.TargetFormat) ? Choices(Targets) : Choices([.. Targets, preset.TargetFormat]);
        ConflictPolicies = Enum.GetValues<ConflictPolicy>()
            .Select(policy => new Choice<ConflictPolicy>(policy, loc["presets.conflict." + Snake(policy)], "")).ToList();
        // Each template's value is its localized text, so a picked template puts text in the
        // interface language into the watermark.
        WatermarkTemplates = new[] { "confidential", "draft", "copy", "sample" }
            .Select(id => loc["watermark.template." + id]).Select(text => new Choice<string>(text, text, "")).ToList();
        WatermarkPositions = Enum.GetValues<WatermarkPosition>()
            .Select(position => new Choice<WatermarkPosition>(position, loc["watermark.position." + Snake(position)], "")).ToList();

        // Starts as the display name, which Apply compares against to tell whether the name was
        // edited.
        _name = loc.DisplayName(preset);
        _targetFormat = TargetFormats.First(choice => choice.Value == preset.TargetFormat);
        _quality = preset.Quality;
        _useCustomFolder = preset.Output.Folder is not null;
        _customFolder = preset.Output.Folder ?? "";
        _conflict = ConflictPolicies.First(choice => choice.Value == preset.Output.Conflict);
        _mergePdf = preset.Pdf.MergeIntoSingle;
        _multiPageTiff = preset.Image.MultiPageTiff;
        _oneArchive = preset.Archive.CombineIntoOne;
        // Gives the non-nullable position a value before the watermark fields are copied in.
        // SetWatermarkDraft then replaces it with the preset's own position.
        _watermarkPosition = WatermarkPositions[0];
        SetWatermarkDraft(preset.Watermark);
    }

    public IReadOnlyList<Choice<string>> TargetFormats { get; }
    public IReadOnlyList<Choice<ConflictPolicy>> ConflictPolicies { get; }
    public IReadOnlyList<Choice<string>> WatermarkTemplates { get; }
    public IReadOnlyList<Choice<WatermarkPosition>> WatermarkPositions { get; }

    /// <summary>Only the formats that trade size for quality have a quality.</summary>
    public bool HasQuality => TargetFormat.Value is "jpg" or "webp" or "mp4" or "mp3";

    public bool IsPdf => TargetFormat.Value == "pdf";
    public bool IsTiff => TargetFormat.Value == "tiff";
    public bool IsZip => TargetFormat.Value == "zip";

    /// <summary>Null while the watermark's fields are valid, else what is wrong with them.</summary>
    public string? WatermarkError
    {
        get
        {
            // The colour must be "#" plus six hex digits, as in "#FF8800". Both "#F80" and "red"
            // get the colour error before Validate runs.
            if (!Regex.IsMatch(WatermarkColor, "^#[0-9A-Fa-f]{6}$"))
                return _loc["watermark.error.color"];
            try
            {
                // Validate reports a bad field with an ArgumentException. Its ParamName chooses
                // between the text error and the general range error.
                GetWatermarkDraft().Validate();
                return null;
            }
            catch (ArgumentException ex)
            {
                return _loc[ex.ParamName == nameof(WatermarkOptions.Text) ? "watermark.error.text" : "watermark.error.range"];
            }
        }
    }

    /// <summary>
    /// A name of only spaces cannot be saved. The custom folder must be non-blank only while it is
    /// switched on.
    /// </summary>
    public bool CanSave => Name.Trim().Length > 0 && WatermarkError is null
        && (!UseCustomFolder || CustomFolder.Trim().Length > 0);

    public WatermarkOptions GetWatermarkDraft() => new()
    {
        Enabled = WatermarkEnabled,
        Text = WatermarkText,
        LogoPath = WatermarkLogoPath,
        FontFamily = WatermarkFontFamily,
        Color = WatermarkColor,
        UseRelativeSize = WatermarkUseRelativeSize,
        RelativeSize = WatermarkRelativeSize,
        FontSize = WatermarkFontSize,
        Opacity = WatermarkOpacity,
        Rotation = WatermarkRotation,
        Position = WatermarkPosition.Value,
        Margin = WatermarkMargin,
        Tile = WatermarkTile
    };

    public void SetWatermarkDraft(WatermarkOptions options)
    {
        WatermarkEnabled = options.Enabled;
        WatermarkText = options.Text;
        WatermarkLogoPath = options.LogoPath;
        WatermarkFontFamily = options.FontFamily;
        WatermarkColor = options.Color;
        WatermarkUseRelativeSize = options.UseRelativeSize;
        WatermarkRelativeSize = options.RelativeSize;
        WatermarkFontSize = options.FontSize;
        WatermarkOpacity = options.Opacity;
        WatermarkRotation = options.Rotation;
        // A position that is not in the list falls back to the first one, as in the constructor.
        WatermarkPosition = WatermarkPositions.FirstOrDefault(choice => choice.Value == options.Position) ?? WatermarkPositions[0];
        WatermarkMargin = options.Margin;
        WatermarkTile = options.Tile;
    }

    /// <summary>Writes the fields into the preset; false, changing nothing, while they cannot be saved.</summary>
    public bool Apply()
    {
        if (!CanSave) return false;
        // A built-in preset keeps following the language until its name is changed.
        if (Name != _loc.DisplayName(_preset))
            _preset.Name = Name.Trim();
        _preset.TargetFormat = TargetFormat.Value;
        // Clamped to 1–100 and then rounded, so 0.4 becomes 1 and 87.6 becomes 88.
        _preset.Quality = (int)Math.Round(Math.Clamp(Quality, 1, 100));
        // With the custom folder switched off, null is stored and the typed folder is dropped.
        _preset.Output.Folder = UseCustomFolder ? CustomFolder.Trim() : null;
        _preset.Output.Conflict = Conflict.Value;
        _preset.Pdf.MergeIntoSingle = MergePdf;
        _preset.Image.MultiPageTiff = MultiPageTiff;
        _preset.Archive.CombineIntoOne = OneArchive;
        // A new options object built from the current fields, the same one WatermarkError checked.
        _preset.Watermark = GetWatermarkDraft();
        return true;
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // The flags are computed from TargetFormat, so bindings hear of them only through these
        // extra notifications.
        if (e.PropertyName == nameof(TargetFormat))
        {
            OnPropertyChanged(nameof(HasQuality));
            OnPropertyChanged(nameof(IsPdf));
            OnPropertyChanged(nameof(IsTiff));
            OnPropertyChanged(nameof(IsZip));
        }
        else if (e.PropertyName is nameof(WatermarkTemplate) && WatermarkTemplate is { } template)
        {
            // Setting the text raises its own change, which re-enters this method and refreshes
            // WatermarkError and CanSave.
            WatermarkText = template.Value;
        }
        // Raising WatermarkError or CanSave re-enters this override. Skipping those two names
        // stops the loop; otherwise CanSave, or WatermarkError through its "Watermark" prefix,
        // would keep raising itself.
        if (e.PropertyName is not (nameof(WatermarkError) or nameof(CanSave)))
        {
            // An ordinal prefix match, so every watermark field must keep a name starting with
            // "Watermark" to refresh the error.
            if (e.PropertyName!.StartsWith("Watermark", StringComparison.Ordinal))
                OnPropertyChanged(nameof(WatermarkError));
            OnPropertyChanged(nameof(CanSave));
        }
    }

    /// <summary>
    /// Each format's label comes from FormatLabels, which falls back to the id in capitals.
    /// </summary>
    private List<Choice<string>> Choices(IEnumerable<string> formats) =>
        formats.Select(id => new Choice<string>(id, FormatLabels.NameOf(_loc, id), "")).ToList();

    /// <summary>
    /// Lower snake case of the member name; a member named TopLeft would give "top_left" for the
    /// string key.
    /// </summary>
    private static string Snake<T>(T value) where T : Enum => JsonNamingPolicy.SnakeCaseLower.ConvertName(value.ToString());
}
