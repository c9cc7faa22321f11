using Avalonia.Controls;

namespace Pelritor.App.Controls;

/// <summary>A short tag; its kind marks it as a warning or as muted.</summary>
public sealed class TagChip : TextBlock
{
    public TagChipKind Kind { get; set; }

    public bool IsWarning => Kind == TagChipKind.Warning;

    public bool IsMuted => Kind == TagChipKind.Muted;

    /// <summary>The text shown when the pointer rests on the tag.</summary>
    public string? ToolTip
    {
        get => Avalonia.Controls.ToolTip.GetTip(this) as string;
        set => Avalonia.Controls.ToolTip.SetTip(this, value);
    }
}

/// <summary>A tag offered while typing: its text, a detail line and a note.</summary>
public sealed class TagSuggestion
{
    public string Text { get; set; } = "";
    public string Detail { get; set; } = "";
    public string Note { get; set; } = "";
}
