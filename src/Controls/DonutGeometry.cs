using Avalonia;

namespace Pelritor.App.Controls;

/// <summary>One piece of a wedge's outline: a line or an arc to a point.</summary>
public readonly record struct DonutWedgeStep(Point To, bool IsArc, double ArcRadius, bool IsLargeArc, bool Clockwise);

/// <summary>A wedge of the ring as an outline: where it starts and the steps around it.</summary>
public sealed record DonutWedge(Point Start, IReadOnlyList<DonutWedgeStep> Steps);

/// <summary>What a point of the quick menu lands on; Index is the entry (or -1), SubIndex the group member (or -1).</summary>
public readonly record struct DonutHit(DonutHitKind Kind, int Index = -1, int SubIndex = -1);

/// <summary>
/// The ring as it is drawn: its centre and outer radius, the entries on the page, how many members
/// each entry shows in the band outside it, whether page buttons show, and whether it shows progress.
/// </summary>
public sealed record DonutRing(Point Center, double Outer, int Count, IReadOnlyList<int>? Members = null,
    bool Paged = false, bool InProgress = false)
{
    public double Inner => Outer * 0.45;
    public double Hub => Inner - DonutGeometry.Gap;
    public double BandInner => Outer + DonutGeometry.Gap;
    public double BandOuter => BandInner + DonutGeometry.BandWidth(Outer);
    public double ButtonRadius => Math.Clamp(Outer * 0.085, 10, 14);

    /// <summary>The edit button, and the cancel button during progress, in the lower half of the hub.</summary>
    public Point EditButton => new(Center.X, Center.Y + Hub * 0.5);
    public Point PagePrevious => EditButton - new Vector(ButtonRadius * 2.5, 0);
    public Point PageNext => EditButton + new Vector(ButtonRadius * 2.5, 0);

    /// <summary>The hub's text area, above the row of buttons.</summary>
    public Rect TitleBounds => new(Center.X - Hub * 0.8, Center.Y - Hub * 0.66, Hub * 1.6, Hub * 1.16 - ButtonRadius - 4);
}

/// <summary>The ring's geometry. Angles are in radians, 0 at twelve o'clock, growing clockwise.</summary>
public static class DonutGeometry
{
    /// <summary>The space between wedges (as QuickMenuGeometry.Wedge leaves it), and around the hub and the band.</summary>
    public const double Gap = 5;

    /// <summary>How deep the band of group members outside the ring is.</summary>
    public static double BandWidth(double outer) => outer * 0.3;

    public static Point PointAt(Point center, double radius, double angle) =>
        new(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));

    /// <summary>The middle of entry <paramref name="index"/> of <paramref name="count"/>; entry 0 is centred at the top.</summary>
    public static double MidAngle(int index, int count) => index * Span(count);

    public static double Span(int count) => 2 * Math.PI / count;

    public static DonutWedge Wedge(Point center, double inner, double outer, double midAngle, double span, double gap, double corner)
    {
        var (offset, half) = (gap / 2, span / 2);
        // The rounding may take neither more than half the ring's depth nor more than the inner arc leaves.
        var room = half < Math.PI / 2 ? (inner * Math.Sin(half) - offset) / (1 - Math.Sin(half)) : double.MaxValue;
        var round = Math.Max(0, Math.Min(corner, Math.Min((outer - inner) / 2 - 0.5, room * 0.95)));

        // A side runs parallel to its edge ray at half the gap; side is +1 at the start edge (the wedge
        // lies clockwise of it) and -1 at the end edge. Each corner's circle touches the side and the arc.
        (Point Line, Point Arc) Corner(double edge, double side, double radius, bool outerCorner)
        {
            var along = new Vector(Math.Sin(edge), -Math.Cos(edge));
            var across = new Vector(Math.Cos(edge), Math.Sin(edge)) * side;
            var reach = outerCorner ? radius - round : radius + round;
            var distance = Math.Sqrt(Math.Max(0, reach * reach - (offset + round) * (offset + round)));
            var circle = along * distance + across * (offset + round);
            return (center + along * distance + across * offset, center + circle * (radius / reach));
        }

        var innerStart = Corner(midAngle - half, 1, inner, false);
        var outerStart = Corner(midAngle - half, 1, outer, true);
        var outerEnd = Corner(midAngle + half, -1, outer, true);
        var innerEnd = Corner(midAngle + half, -1, inner, false);
        var large = span > Math.PI;
        return new DonutWedge(innerStart.Line,
        [
            new(outerStart.Line, false, 0, false, true),
            new(outerStart.Arc, true, round, false, true),
            new(outerEnd.Arc, true, outer, large, true),
            new(outerEnd.Line, true, round, false, true),
            new(innerEnd.Line, false, 0, false, true),
            new(innerEnd.Arc, true, round, false, true),
            new(innerStart.Arc, true, inner, large, false),
            new(innerStart.Line, true, round, false, true)
        ]);
    }

    /// <summary>What the point lands on; the gaps between wedges count for the nearer wedge.</summary>
    public static DonutHit HitTest(DonutRing ring, Point point)
    {
        var distance = Point.Distance(point, ring.Center);
        bool On(Point button) => Point.Distance(point, button) <= ring.ButtonRadius + 2;
        if (distance < ring.Inner)
        {
            if (On(ring.EditButton))
                return new(ring.InProgress ? DonutHitKind.ProgressCancel : DonutHitKind.EditButton);
            if (ring.Paged && !ring.InProgress && On(ring.PagePrevious))
                return new(DonutHitKind.PagePrevious);
            if (ring.Paged && !ring.InProgress && On(ring.PageNext))
                return new(DonutHitKind.PageNext);
            return new(DonutHitKind.Center);
        }
        if (ring.InProgress || ring.Count == 0)
            return new(distance > ring.Outer ? DonutHitKind.Outside : ring.InProgress ? DonutHitKind.ProgressRing : DonutHitKind.EmptyRing);

        var span = Span(ring.Count);
        // The angle turned by half a span (and into 0 to 2π), so that each wedge starts at a multiple of the span.
        var turned = (Math.Atan2(point.X - ring.Center.X, ring.Center.Y - point.Y) + span / 2 + 2 * Math.PI) % (2 * Math.PI);
        var index = Math.Min((int)(turned / span), ring.Count - 1);
        if (distance <= ring.Outer)
            return new(DonutHitKind.Segment, index);
        var members = ring.Members is { } shown && index < shown.Count ? shown[index] : 0;
        if (members == 0 || distance > ring.BandOuter)
            return new(DonutHitKind.Outside);
        return new(DonutHitKind.SubSegment, index, Math.Min((int)((turned - index * span) / (span / members)), members - 1));
    }

    /// <summary>
    /// The widest box of the given height, centred on the wedge's middle line, that stays
    /// <paramref name="inset"/> inside the wedge; its width is 0 when nothing fits.
    /// </summary>
    internal static Rect LabelBounds(Point center, double inner, double outer, double midAngle, double span, double inset, double height)
    {
        var edges = span < 2 * Math.PI - 0.001
            ? new[] { new Vector(Math.Cos(midAngle - span / 2), Math.Sin(midAngle - span / 2)), -new Vector(Math.Cos(midAngle + span / 2), Math.Sin(midAngle + span / 2)) }
            : [];
        bool Fits(Rect box)
        {
            var closest = new Point(Math.Clamp(center.X, box.Left, box.Right), Math.Clamp(center.Y, box.Top, box.Bottom));
            // Every corner stays inside the rim and clear of both sides; the nearest point stays off the hub.
            return Point.Distance(closest, center) >= inner + inset
                && new[] { box.TopLeft, box.TopRight, box.BottomLeft, box.BottomRight }.All(corner =>
                    Point.Distance(corner, center) <= outer - inset
                    && edges.All(across => Vector.Dot(corner - center, across) >= Gap / 2 + inset));
        }

        var best = default(Rect);
        // Half way between the radii first; a box nearer the hub or the rim only wins when clearly wider.
        foreach (var share in new[] { 0.5, 0.45, 0.55, 0.4, 0.6, 0.35, 0.65 })
        {
            var middle = PointAt(center, inner + (outer - inner) * share, midAngle);
            Rect Box(double width) => new(middle.X - width / 2, middle.Y - height / 2, width, height);
            double low = 0, high = 2 * outer;
            for (var step = 0; step < 24; step++)
            {
                var width = (low + high) / 2;
                (low, high) = Fits(Box(width)) ? (width, high) : (low, width);
            }
            if (best == default || low > best.Width + 6)
                best = Box(low);
        }
        return best;
    }
}
