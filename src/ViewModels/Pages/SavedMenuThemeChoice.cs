/*
 * Pairs an optional theme id with a name; text rendering shows Name.
 */
namespace Pelritor.App.ViewModels.Pages;

public sealed record SavedMenuThemeChoice(string? Id, string Name)
{
    public override string ToString() => Name;
}
