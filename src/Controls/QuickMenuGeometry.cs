/*
 * Builds the hit-testable shapes for a quick menu in several layouts, and draws a small preview of
 * each layout. SizeFor picks a canvas size for a layout and radius. Create fills a canvas of that
 * size with one center shape and up to six item regions, each holding a fill shape and a separate
 * label rectangle. IndexAt then maps a pointer position back to an item index, so it must be given
 * points in the same coordinate space that was passed to Create. QuickMenuLayoutGlyph chains
 * SizeFor and Create at a fixed radius and scales the result down to icon size.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Pelritor.Core.Settings;

namespace Pelritor.App.Controls;

/// <summary>
/// Shape is what gets filled and hit-tested, while TextBounds is laid out separately. Center is
/// therefore the middle of the label box, which in the interlaced layout is not the middle of the
/// band shape.
/// </summary>
internal sealed record QuickMenuRegion(Geometry Shape, Rect TextBounds)
{
    public Rect Bounds => Shape.Bounds;

    public Point Center => TextBounds.Center;
}

/// <summary>
/// Regions are ordered by item, so a region's list index is the item index that IndexAt reports.
/// </summary>
internal sealed record QuickMenuGeometry(Geometry CenterShape,
    IReadOnlyList<QuickMenuRegion> Regions)
{
    /// <summary>
    /// Height of the strip kept free at the bottom; Create centers the menu in the area above it,
    /// at (Height - FooterHeight) / 2.
    /// </summary>
    internal const double FooterHeight = 48;
    private const double HeaderHeight = 78;
    private const double RowGap = 8;

    public Rect CenterBounds => CenterShape.Bounds;

    /// <summary>
    /// Scans regions in order and returns the first whose filled shape contains the point, so the
    /// earlier item wins where shapes overlap. Returns -1 over gaps and over the center shape.
    /// </summary>
    public int IndexAt(Point point)
    {
        for (var index = 0; index < Regions.Count; index++)
        {
            if (Regions[index].Shape.FillContains(point))
                return index;
        }
        return -1;
    }

    /// <summary>
    /// Vertical and dock sizes always reserve room for six items, whatever count Create later
    /// receives. For example, Vertical at radius 80 has width Clamp(152, 250, 360) = 250 and row
    /// height 48, giving a height of 78 + 288 + 40 + 20 + 48 = 474.
    /// </summary>
    public static Size SizeFor(QuickMenuLayout layout, double radius,
        bool groupSpace = false)
    {
        if (layout == QuickMenuLayout.InterlacedArt)
        {
            var field = InterlacedArtSide(radius);
            return new Size(field + 42, field + 42 + FooterHeight);
        }

        if (layout == QuickMenuLayout.Vertical)
        {
            return new Size(Math.Clamp(radius * 1.9, 250, 360),
                HeaderHeight + 6 * RowHeight(radius) + 40 + 20 + FooterHeight);
        }

        if (layout == QuickMenuLayout.DockRibbon)
        {
            return new Size(6 * DockChipWidth(radius) + 40 + 24,
                HeaderHeight + DockChipHeight(radius) + 20 + FooterHeight);
        }

        // groupSpace only reaches DonutMenu.SideFor for the Donut layout. Donut gets a square with
        // no footer, SplitArc a height tied to the radius, and every other layout a square plus
        // the footer.
        var side = DonutMenu.SideFor(radius,
            layout == QuickMenuLayout.Donut && groupSpace);
        return layout == QuickMenuLayout.SplitArc
            ? new Size(side, radius * 1.48 + 42 + FooterHeight)
            : new Size(side, side + (layout == QuickMenuLayout.Donut ? 0 : FooterHeight));
    }

    /// <summary>
    /// The lower clamp bounds keep rows and chips usable at small radii; at radius 80, every one of
    /// these four helpers returns its lower bound.
    /// </summary>
    private static double RowHeight(double radius) => Math.Clamp(radius * 0.34, 48, 68);

    private static double DockChipWidth(double radius) => Math.Clamp(radius * 0.64, 82, 128);

    private static double DockChipHeight(double radius) => Math.Clamp(radius * 0.42, 54, 80);

    private static double InterlacedArtSide(double radius) => Math.Clamp(radius * 2.95, 420, 680);

    /// <summary>
    /// Centers the square art field horizontally and inside the area above the footer. With the
    /// SizeFor size 462 x 510 at radius 80, the field is 420 and lands at (21, 21).
    /// </summary>
    internal static Rect InterlacedArtBounds(Size size, double radius)
    {
        var field = InterlacedArtSide(radius);
        return new Rect((size.Width - field) / 2, (size.Height - FooterHeight - field) / 2,
            field, field);
    }

    /// <summary>
    /// count is capped at six because the interlaced tables and the clover cell array hold exactly
    /// six entries each. center sits above the footer strip and is used by the Rosette, Grid,
    /// Capsule, Clover and default cases.
    /// </summary>
    public static QuickMenuGeometry Create(QuickMenuLayout layout, Size size, double radius,
        int count, double corner)
    {
        count = Math.Clamp(count, 0, 6);
        var center = new Point(size.Width / 2, (size.Height - FooterHeight) / 2);
        var regions = new List<QuickMenuRegion>(count);
        Geometry shape;
        switch (layout)
        {
            case QuickMenuLayout.InterlacedArt:
                var art = InterlacedArtBounds(size, radius);
                // The Interlaced tables store fractions of the art square; Art scales them into
                // canvas pixels.
                Point Art(Point point) => new(art.X + point.X * art.Width,
                    art.Y + point.Y * art.Height);
                for (var index = 0; index < count; index++)
                {
                    // previous wraps item 0 to 5, so each band is closed by its left neighbour's
                    // seam and hole corner.
                    var previous = (index + 5) % 6;
                    // Five-point band running from the previous seam over this item's outer corner
                    // to its own seam, then back along the central hole.
                    var body = new[]
                    {
                        Art(InterlacedSeams[previous]),
                        Art(InterlacedOuter[index]),
                        Art(InterlacedSeams[index]),
                        Art(InterlacedHole[index]),
                        Art(InterlacedHole[previous])
                    };
                    var labelBox = InterlacedLabels[index];
                    // Insetting each band by 2.2 px leaves a visible gap between neighbours before
                    // the corners are rounded.
                    regions.Add(new QuickMenuRegion(
                        RoundedPolygon(InsetPolygon(body, 2.2),
                            Math.Clamp(corner, 4, 10)),
                        new Rect(art.X + labelBox.X * art.Width,
                            art.Y + labelBox.Y * art.Height,
                            labelBox.Width * art.Width,
                            labelBox.Height * art.Height)));
                }
                shape = RoundedPolygon(InterlacedHole.Select(Art).ToArray(), 5);
                break;

            case QuickMenuLayout.DockRibbon:
                var chipWidth = DockChipWidth(radius);
                var chipHeight = DockChipHeight(radius);
                // The title ribbon is capped at the canvas width minus 24. At radius 80 its width
                // is Min(532, 180) = 180.
                var ribbonWidth = Math.Min(size.Width - 24,
                    Math.Clamp(radius * 1.5, 180, 280));
                var ribbon = new Rect((size.Width - ribbonWidth) / 2, 8, ribbonWidth, 58);
                shape = Rounded(ribbon, 20);
                for (var index = 0; index < count; index++)
                {
                    // Chips sit in one row starting at x = 12 with an 8 px gap; at radius 80 each
                    // chip is 82 x 54.
                    var tile = new Rect(12 + index * (chipWidth + 8), HeaderHeight,
                        chipWidth, chipHeight);
                    regions.Add(new QuickMenuRegion(
                        Rounded(tile, Math.Min(chipHeight / 2, 23)),
                        tile.Deflate(new Thickness(9, 7))));
                }
                break;

            case QuickMenuLayout.SplitArc:
                // The upper row (items 0-2) is a ring from 0.63r to r, and the lower row (items
                // 3-5) is a ring from 0.20r to 0.57r, both around the same pivot.
                var pivot = new Point(size.Width / 2, radius + 21);
                const double half = Math.PI / 3;
                for (var index = 0; index < count; index++)
                {
                    // index % 3 - 1 gives -1, 0, 1, so each row holds three 60-degree wedges
                    // centered on angles -60, 0 and 60 degrees.
                    var angle = (index % 3 - 1) * half;
                    var upper = index < 3;
                    var inner = radius * (upper ? 0.63 : 0.20);
                    var outer = radius * (upper ? 1.00 : 0.57);
                    var chip = DonutGeometry.PointAt(pivot, (inner + outer) / 2, angle);
                    regions.Add(new QuickMenuRegion(
                        Wedge(pivot, inner, outer, angle, half, corner),
                        new Rect(chip.X - radius * 0.21, chip.Y - radius * 0.095,
                            radius * 0.42, radius * 0.19)));
                }

                // The center shape is a rounded bar just below the pivot, width Clamp(1.05r, 120,
                // 220).
                var field = Math.Clamp(radius * 1.05, 120, 220);
                shape = Rounded(new Rect(pivot.X - field / 2, pivot.Y + radius * 0.10,
                    field, Math.Clamp(radius * 0.38, FooterHeight, 64)), 18);
                break;

            case QuickMenuLayout.Rosette:
                for (var index = 0; index < count; index++)
                {
                    // Petal slots always divide the circle into six, so fewer items leave empty
                    // slots instead of spreading out.
                    var angle = DonutGeometry.MidAngle(index, 6);
                    var chip = DonutGeometry.PointAt(center, radius * 0.68, angle);
                    regions.Add(new QuickMenuRegion(
                        Petal(chip, angle, radius * 0.25, radius * 0.32),
                        new Rect(chip.X - radius * 0.205, chip.Y - radius * 0.16,
                            radius * 0.41, radius * 0.32)));
                }

                var hub = radius * 0.28;
                shape = new EllipseGeometry(new Rect(center.X - hub, center.Y - hub, hub * 2, hub * 2));
                break;

            case QuickMenuLayout.Vertical:
                // A 66 px header sits at the top inside 10 px margins; rows follow from y = 78
                // with a stride of row height plus RowGap (at radius 80, row 2 starts at 78 + 2 *
                // 56 = 190).
                shape = Rounded(new Rect(10, 8, size.Width - 20, 66), 14);
                var rowHeight = RowHeight(radius);
                for (var index = 0; index < count; index++)
                {
                    var row = new Rect(10, HeaderHeight + index * (rowHeight + RowGap),
                        size.Width - 20, rowHeight);
                    regions.Add(new QuickMenuRegion(Rounded(row, Math.Clamp(corner, 5, 14)),
                        row.Deflate(new Thickness(36, 6, 14, 6))));
                }
                break;

            case QuickMenuLayout.Grid:
                const double spacing = 8;
                // Three columns, and rows = ceiling(count / 3), with at least one row even when
                // count is 0.
                var rows = Math.Max(1, (count + 2) / 3);
                // side is the smaller of the width-limited and height-limited tile sizes. At
                // radius 80 with six items: Min((152 - 16) / 3, (102.4 - 8) / 2) = 45.33, so
                // gridWidth is 152.
                var side = Math.Min((radius * 1.9 - 2 * spacing) / 3,
                    (radius * 1.28 - (rows - 1) * spacing) / rows);
                var gridWidth = 3 * side + 2 * spacing;
                // The title bar sits at the top (center.Y - r) and the tiles start lower, at
                // center.Y - 0.43r.
                shape = Rounded(new Rect(center.X - gridWidth / 2, center.Y - radius,
                    gridWidth, Math.Clamp(radius * 0.4, FooterHeight, 66)), 14);
                for (var index = 0; index < count; index++)
                {
                    var tile = new Rect(center.X - gridWidth / 2 + (index % 3) * (side + spacing),
                        center.Y - radius * 0.43 + (index / 3) * (side + spacing),
                        side, side);
                    regions.Add(new QuickMenuRegion(Rounded(tile, Math.Clamp(corner * 0.55, 3, 8)),
                        tile.Deflate(7)));
                }
                break;

            case QuickMenuLayout.Capsule:
                // Items share a 216-degree arc starting at -0.6 pi; the Max guard only avoids
                // dividing by zero, since the loop does not run at count 0.
                var span = Math.PI * 1.2 / Math.Max(count, 1);
                for (var index = 0; index < count; index++)
                {
                    var angle = -Math.PI * 0.6 + (index + 0.5) * span;
                    var chip = DonutGeometry.PointAt(center, radius * 0.72, angle);
                    // The label width is the larger of the arc length minus 8 and a sine-based
                    // width, clamped to 36..110. At radius 80 with six items, the first item gets
                    // Max(28.2, 43.2) = 43.2.
                    var width = Math.Clamp(Math.Max(span * radius * 0.72 - 8,
                        radius * 0.54 * Math.Abs(Math.Sin(angle))), 36, 110);
                    regions.Add(new QuickMenuRegion(
                        Wedge(center, radius * 0.45, radius, angle, span, corner * 0.5),
                        new Rect(chip.X - width / 2, chip.Y - radius * 0.19, width, radius * 0.38)));
                }
                var titleWidth = radius * 0.9;
                shape = Rounded(new Rect(center.X - titleWidth / 2, center.Y + radius * 0.51,
                    titleWidth, Math.Clamp(radius * 0.39, FooterHeight, 64)), 14);
                break;

            case QuickMenuLayout.Clover:
                var step = radius * 0.32;
                // Neighbour cells of a hexagon with circumradius step lie 2 * apothem = sqrt(3) *
                // step apart. The six offsets place cells at the top, upper right, lower right,
                // bottom, lower left and upper left.
                var apothem = Math.Sqrt(3) * step / 2;
                var cells = new[]
                {
                    new Point(0, -2 * apothem), new Point(1.5 * step, -apothem), new Point(1.5 * step, apothem),
                    new Point(0, 2 * apothem), new Point(-1.5 * step, apothem), new Point(-1.5 * step, -apothem)
                };
                for (var index = 0; index < count; index++)
                {
                    var cell = center + new Vector(cells[index].X, cells[index].Y);
                    // Shrinking each cell by 3 px below step leaves a gap between touching
                    // hexagons.
                    regions.Add(new QuickMenuRegion(Hexagon(cell, step - 3, corner),
                        new Rect(cell.X - step * 0.72, cell.Y - step * 0.55, step * 1.44, step * 1.1)));
                }
                shape = Hexagon(center, step * 0.82, corner);
                break;

            default:
                var orbit = radius * 0.72;
                // Half the chord between adjacent orbit points, minus 5, keeps neighbouring
                // circles apart; a single item has no neighbour and falls back to 0.29r.
                var chordRadius = count > 1
                    ? orbit * Math.Sin(Math.PI / count) - 5
                    : radius * 0.29;
                // At radius 80 with six items: Min(23.2, 28.8 - 5) = 23.2; with fewer items the
                // 0.29r cap wins.
                var chipRadius = Math.Min(radius * 0.29, chordRadius);
                for (var index = 0; index < count; index++)
                {
                    var chip = DonutGeometry.PointAt(center, orbit, DonutGeometry.MidAngle(index, count));
                    regions.Add(new QuickMenuRegion(
                        new EllipseGeometry(new Rect(chip.X - chipRadius, chip.Y - chipRadius,
                            chipRadius * 2, chipRadius * 2)),
                        new Rect(chip.X - chipRadius * 0.75, chip.Y - chipRadius * 0.62,
                            chipRadius * 1.5, chipRadius * 1.24)));
                }
                var hubRadius = radius * 0.30;
                shape = new EllipseGeometry(new Rect(center.X - hubRadius,
                    center.Y - hubRadius, hubRadius * 2, hubRadius * 2));
                break;
        }
        return new QuickMenuGeometry(shape, regions);
    }

    /// <summary>
    /// Corner radii are floored at 6, so small requested radii still round.
    /// </summary>
    private static Geometry Rounded(Rect rect, double radius) =>
        new RectangleGeometry(rect, Math.Max(6, radius), Math.Max(6, radius));

    private static readonly Point[] InterlacedOuter =
    [
        new(0.277, 0.085), new(0.720, 0.085), new(0.980, 0.515),
        new(0.720, 0.908), new(0.255, 0.908), new(0.025, 0.515)
    ];

    private static readonly Point[] InterlacedSeams =
    [
        new(0.575, 0.085), new(0.908, 0.370), new(0.835, 0.760),
        new(0.438, 0.908), new(0.105, 0.662), new(0.145, 0.260)
    ];

    private static readonly Point[] InterlacedHole =
    [
        new(0.403, 0.370), new(0.585, 0.370), new(0.673, 0.519),
        new(0.585, 0.663), new(0.403, 0.663), new(0.318, 0.519)
    ];

    private static readonly Rect[] InterlacedLabels =
    [
        new(0.220, 0.200, 0.210, 0.110), new(0.5325, 0.2025, 0.235, 0.115),
        new(0.720, 0.4425, 0.210, 0.115), new(0.575, 0.6975, 0.210, 0.115),
        new(0.2325, 0.6925, 0.235, 0.115), new(0.080, 0.480, 0.200, 0.100)
    ];

    /// <summary>
    /// Moves every edge of the polygon inward by distance, and each new vertex is where two shifted
    /// edges meet. The shoelace sign detects the winding, so the left-hand normal is flipped to
    /// point inward either way. Consecutive vertices must differ, because each edge vector is
    /// divided by its length.
    /// </summary>
    private static Point[] InsetPolygon(Point[] vertices, double distance)
    {
        var area = 0d;
        for (var i = 0; i < vertices.Length; i++)
        {
            var a = vertices[i]; var b = vertices[(i + 1) % vertices.Length];
            area += a.X * b.Y - b.X * a.Y;
        }
        var side = area >= 0 ? 1.0 : -1.0;

        double Cross(Vector a, Vector b) => a.X * b.Y - a.Y * b.X;
        var result = new Point[vertices.Length];
        for (var i = 0; i < vertices.Length; i++)
        {
            var previous = vertices[(i + vertices.Length - 1) % vertices.Length];
            var current = vertices[i];
            var next = vertices[(i + 1) % vertices.Length];
            Vector inbound = current - previous; inbound /= inbound.Length;
            Vector outbound = next - current; outbound /= outbound.Length;
            var normalInbound = new Vector(-inbound.Y, inbound.X) * side;
            var normalOutbound = new Vector(-outbound.Y, outbound.X) * side;
            var lineStart = current + normalInbound * distance;
            var lineEnd = current + normalOutbound * distance;
            var bend = Cross(inbound, outbound);
            // For nearly straight corners the two shifted lines do not intersect usefully, so the
            // averaged normal is used; for parallel edges that equals one normal times distance.
            // Otherwise the intersection parameter along the inbound line is found by a
            // cross-product ratio.
            result[i] = Math.Abs(bend) < .000001
                ? current + (normalInbound + normalOutbound) * (distance / 2)
                : lineStart + inbound * (Cross(lineEnd - lineStart, outbound) / bend);
        }
        return result;
    }

    /// <summary>
    /// Cuts back every corner along both adjacent edges and joins the cut points with a quadratic
    /// curve whose control point is the original vertex. The figure is closed back to the first
    /// start point.
    /// </summary>
    private static Geometry RoundedPolygon(Point[] vertices, double corner)
    {
        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            for (var i = 0; i < vertices.Length; i++)
            {
                var current = vertices[i];
                var previous = vertices[(i + vertices.Length - 1) % vertices.Length];
                var next = vertices[(i + 1) % vertices.Length];
                Vector toPrevious = previous - current; Vector toNext = next - current;
                // The cut is at least 4 but at most 22 percent of the shorter adjacent edge, so
                // the two cuts on one edge use at most 44 percent of it and never cross.
                var rounding = Math.Min(Math.Max(4, corner),
                    Math.Min(toPrevious.Length, toNext.Length) * .22);
                var start = current + toPrevious / toPrevious.Length * rounding;
                var end = current + toNext / toNext.Length * rounding;
                if (i == 0) ctx.BeginFigure(start, true);
                else ctx.LineTo(start, true);
                ctx.QuadraticBezierTo(current, end, true);
            }
            ctx.EndFigure(true);
        }
        return geometry;
    }

    /// <summary>
    /// Closed petal made of four cubic curves in a local frame. x runs along (cos, sin) scaled by
    /// halfWidth, and y along that direction turned a quarter turn, scaled by halfLength. The
    /// widest points sit slightly toward the y = -1 end, and the ends at y = -1 and y = 1 use
    /// slightly different control spreads.
    /// </summary>
    private static Geometry Petal(Point center, double angle,
        double halfWidth, double halfLength)
    {
        var tangent = new Vector(Math.Cos(angle), Math.Sin(angle));
        var radial = new Vector(Math.Sin(angle), -Math.Cos(angle));
        Point At(double x, double y) =>
            center + tangent * (x * halfWidth) + radial * (y * halfLength);
        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            ctx.BeginFigure(At(0, -1), true);
            ctx.CubicBezierTo(At(.52, -1), At(1, -.56), At(1, -.04));
            ctx.CubicBezierTo(At(1, .56), At(.55, 1), At(0, 1));
            ctx.CubicBezierTo(At(-.55, 1), At(-1, .56), At(-1, -.04));
            ctx.CubicBezierTo(At(-1, -.56), At(-.52, -1), At(0, -1));
            ctx.EndFigure(true);
        }
        return geometry;
    }

    /// <summary>
    /// Flat-sided hexagon with vertices every 60 degrees starting on the positive x axis. Because
    /// the side length equals radius, capping cut at 0.34 * radius leaves part of every edge
    /// straight. cut must be assigned before Toward runs, since Toward reads it. Math.Clamp throws
    /// when 6 exceeds 0.34 * radius, so radius must be at least about 17.65.
    /// </summary>
    private static Geometry Hexagon(Point center, double radius, double corner)
    {
        double cut;
        Point Vertex(int i) =>
            new(center.X + radius * Math.Cos(i * Math.PI / 3),
                center.Y + radius * Math.Sin(i * Math.PI / 3));
        Point Toward(Point from, Point to)
        {
            Vector step = to - from;
            return from + step / step.Length * cut;
        }

        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            var vertices = Enumerable.Range(0, 6).Select(Vertex).ToArray();
            cut = Math.Clamp(corner * 1.3, 6, radius * 0.34);
            for (var i = 0; i < 6; i++)
            {
                var current = vertices[i];
                var start = Toward(current, vertices[(i + 5) % 6]);
                var end = Toward(current, vertices[(i + 1) % 6]);
                if (i == 0) ctx.BeginFigure(start, true);
                else ctx.LineTo(start, true);
                ctx.QuadraticBezierTo(current, end, true);
            }
            ctx.EndFigure(true);
        }
        return geometry;
    }

    /// <summary>
    /// Replays the outline from DonutGeometry.Wedge, a start point followed by line or circular arc
    /// steps, into a filled StreamGeometry. The corner radius is floored at 5. It is internal so
    /// the layout glyph can draw donut wedges directly.
    /// </summary>
    internal static Geometry Wedge(Point center, double inner, double outer, double angle, double span, double corner)
    {
        var outline = DonutGeometry.Wedge(center, inner, outer, angle, span, DonutGeometry.Gap, Math.Max(5, corner));
        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            ctx.BeginFigure(outline.Start, true);
            foreach (var step in outline.Steps)
            {
                if (step.IsArc)
                    ctx.ArcTo(step.To, new Size(step.ArcRadius, step.ArcRadius),
                        0, step.IsLargeArc,
                        step.Clockwise ? SweepDirection.Clockwise : SweepDirection.CounterClockwise);
                else
                    ctx.LineTo(step.To, true);
            }
            ctx.EndFigure(true);
        }
        return geometry;
    }
}

/// <summary>
/// Fixed 54 x 54 preview of a layout. AffectsRender makes a change of Layout trigger a redraw.
/// </summary>
public sealed class QuickMenuLayoutGlyph : Control
{
    public static readonly StyledProperty<QuickMenuLayout> LayoutProperty =
        AvaloniaProperty.Register<QuickMenuLayoutGlyph, QuickMenuLayout>(nameof(Layout));

    public QuickMenuLayout Layout
    {
        get => GetValue(LayoutProperty);
        set => SetValue(LayoutProperty, value);
    }

    static QuickMenuLayoutGlyph() => AffectsRender<QuickMenuLayoutGlyph>(LayoutProperty);

    protected override Size MeasureOverride(Size availableSize) => new(54, 54);

    public override void Render(DrawingContext context)
    {
        // Designs at radius 80 with the SizeFor size, then scales uniformly to fit the control.
        // The translation centers the scaled drawing; its offsets are in control pixels because it
        // is applied after the scale.
        var designSize = QuickMenuGeometry.SizeFor(Layout, 80);
        var scale = Math.Min(Bounds.Width / designSize.Width, Bounds.Height / designSize.Height);
        using var pushed = context.PushTransform(Matrix.CreateScale(scale, scale) *
            Matrix.CreateTranslation((Bounds.Width - designSize.Width * scale) / 2,
                (Bounds.Height - designSize.Height * scale) / 2));

        // One color per item index; Create never returns more than six regions, so the index stays
        // in range.
        var colors = new[] { "#E7B65A", "#DE8B73", "#78AE92", "#A49CC4", "#D5B776", "#8FA8B0" };
        // Donut is drawn as six ring wedges (radius 36 to 80) around the middle of its footer-less
        // square, instead of through Create.
        if (Layout == QuickMenuLayout.Donut)
        {
            for (var index = 0; index < 6; index++)
            {
                context.DrawGeometry(new SolidColorBrush(Color.Parse(colors[index])), null,
                    QuickMenuGeometry.Wedge(new Point(designSize.Width / 2, designSize.Height / 2),
                        36, 80, DonutGeometry.MidAngle(index, 6),
                        DonutGeometry.Span(6), 4));
            }
            return;
        }
        // Six items with corner 7. The center shape is then overlaid at half opacity, except in
        // the interlaced layout, where its hole stays empty.
        var menu = QuickMenuGeometry.Create(Layout, designSize, 80, 6, 7);
        for (var index = 0; index < menu.Regions.Count; index++)
        {
            context.DrawGeometry(new SolidColorBrush(Color.Parse(colors[index])), null,
                menu.Regions[index].Shape);
        }
        if (Layout != QuickMenuLayout.InterlacedArt)
        {
            context.DrawGeometry(new SolidColorBrush(Color.Parse("#A49CC4"), .5), null,
                menu.CenterShape);
        }
    }
}
