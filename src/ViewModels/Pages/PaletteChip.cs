namespace Pelritor.App.ViewModels.Pages;

/// <summary>One preset shown on the palette toolbar.</summary>
public sealed record PaletteChip(string PresetId, string Label, string Caption);

/// <summary>A selectable quick-menu layout shown as a picker row.</summary>
public sealed record MenuLayoutChoice(Core.Settings.QuickMenuLayout Value, string Label, string Detail);
