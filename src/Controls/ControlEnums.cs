/*
 * Declares three plain enums with no explicit values, so members number from zero in declaration
 * order.
 */
namespace Pelritor.App.Controls;

public enum DonutHitKind
{
    Outside,
    Center,
    Segment,
    EmptyRing,
    EditButton,
    ProgressRing,
    ProgressCancel,
    SubSegment,
    PagePrevious,
    PageNext
}

public enum DonutProgressOutcome
{
    Succeeded,
    Failed,
    Cancelled
}

public enum TagChipKind
{
    Normal,
    Warning,
    Muted
}
