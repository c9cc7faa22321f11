using Avalonia;

namespace Pelritor.App.Controls;

/// <summary>One piece of a wedge's outline: a line or an arc to a point.</summary>
public readonly record struct DonutWedgeStep(Point To, bool IsArc, double ArcRadius, bool IsLargeArc, bool Clockwise);

/// <summary>A wedge of the ring as an outline: where it starts and the steps around it.</summary>
public sealed record DonutWedge(Point Start, IReadOnlyList<DonutWedgeStep> Steps);

/// <summary>What a point of the quick menu lands on; Index is the entry (or -1), SubIndex the group member (or -1).</summary>
public readonly record struct DonutHit(DonutHitKind Kind, int Index = -1, int SubIndex = -1);

/// <summary>The ring's geometry. Angles are in radians, 0 at twelve o'clock, growing clockwise.</summary>
public static class DonutGeometry
{
    public static Point PointAt(Point center, double radius, double angle) => throw new NotImplementedException();

    /// <summary>The middle of entry <paramref name="index"/> of <paramref name="count"/>; entry 0 is centred at the top.</summary>
    public static double MidAngle(int index, int count) => throw new NotImplementedException();

    public static double Span(int count) => throw new NotImplementedException();

    public static DonutWedge Wedge(Point center, double inner, double outer, double midAngle, double span, double gap, double corner) =>
        throw new NotImplementedException();
}
