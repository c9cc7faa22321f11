/*
 * Builds a hexagon of radius 29 centred at (32, 32) as one closed figure, with each corner rounded
 * by a quadratic curve.
 */
using Avalonia;
using Avalonia.Media;

namespace Pelritor.App.Controls;

static class DropDockGeometry
{
    internal static Geometry Create()
    {
        var center = new Point(32, 32);
        // Angles step 60 degrees from zero, so the first vertex is (61, 32) and the top and bottom
        // edges are flat.
        var points = Enumerable.Range(0, 6)
            .Select(i => new Point(center.X + 29 * Math.Cos(i * Math.PI / 3), center.Y + 29 * Math.Sin(i * Math.PI / 3)))
            .ToArray();

        static Point Towards(Point from, Point to)
        {
            var v = new Vector(to.X - from.X, to.Y - from.Y);
            return from + v / v.Length * 5;
        }

        var geometry = new StreamGeometry();
        using var c = geometry.Open();
        for (var i = 0; i < points.Length; i++)
        {
            var p = points[i];
            var start = Towards(p, points[(i + 5) % 6]);
            var end = Towards(p, points[(i + 1) % 6]);
            if (i == 0) c.BeginFigure(start, true);
            else c.LineTo(start, true);
            // The vertex is the control point, so each corner is cut between the two points 5
            // units along its edges.
            c.QuadraticBezierTo(p, end, true);
        }
        c.EndFigure(true);
        return geometry;
    }
}
