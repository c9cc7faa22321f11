/*
 * Immutable menu entry; a non-null Children list marks it as a group, which can expand only when
 * that list has items.
 */
namespace Pelritor.App.Controls;

public sealed class DonutItem
{
    public required string Id { get; init; }
    public required string Label { get; init; }
    public string? Caption { get; init; }
    public bool IsEnabled { get; init; } = true;
    public string? DisabledReason { get; init; }
    public IReadOnlyList<DonutItem>? Children { get; init; }

    public bool IsGroup => Children is not null;
    public bool CanExpand => Children is { Count: > 0 };
}
