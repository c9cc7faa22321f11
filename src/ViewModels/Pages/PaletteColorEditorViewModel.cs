/*
 * Holds one editable color text, trims it, validates it with the settings color check and parses
 * it into a preview brush. Each edit refreshes Brush and Error, then calls the owner's callback.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Pelritor.Core.Settings;

namespace Pelritor.App.ViewModels.Pages;

/// <summary>One editable hex color with a live SolidColorBrush preview.</summary>
public sealed partial class PaletteColorEditorViewModel : ObservableObject
{
    private readonly string _invalidMessage;
    private readonly Action _changed;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Brush), nameof(Error))]
    private string _hex;

    public PaletteColorEditorViewModel(string hex, string invalidMessage, Action changed)
    {
        _hex = hex;
        _invalidMessage = invalidMessage;
        _changed = changed;
    }

    public bool IsValid => QuickMenuAppearance.IsColor(Hex.Trim());
    /// <summary>
    /// Text that does not parse gives a transparent brush instead of an exception.
    /// </summary>
    public IBrush Brush => Color.TryParse(Hex.Trim(), out var c) ? new SolidColorBrush(c, 1) : Brushes.Transparent;
    public string? Error => IsValid ? null : _invalidMessage;
    partial void OnHexChanged(string value) => _changed();
}
