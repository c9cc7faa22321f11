namespace Pelritor.App.ViewModels;

/// <summary>A value offered in a list, with the text shown for it.</summary>
public sealed record Choice<T>(T Value, string Label, string Detail) : IChoice
{
    /// <summary>Lists without an item template show the label.</summary>
    public override string ToString() => Label;
}
