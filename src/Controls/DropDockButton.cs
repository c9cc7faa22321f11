/*
 * Button whose clickable area is a geometry rather than its rectangle: a hit point is mapped into
 * the button's coordinates and accepted only inside the shape's fill.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Rendering;

namespace Pelritor.App.Controls;

public sealed class DropDockButton : Button, ICustomHitTest
{
    /// <summary>
    /// The default geometry is created once, at registration, and shared by every button that never
    /// sets Shape.
    /// </summary>
    public static readonly StyledProperty<Geometry> ShapeProperty =
        AvaloniaProperty.Register<DropDockButton, Geometry>(
            nameof(Shape),
            defaultValue: DropDockGeometry.Create());

    public Geometry Shape
    {
        get => GetValue(ShapeProperty);
        set => SetValue(ShapeProperty, value);
    }

    bool ICustomHitTest.HitTest(Point point)
    {
        var topLevel = TopLevel.GetTopLevel(this);
        // With no top level or no translation, the hit test fails.
        Point? localPoint = topLevel is not null
            ? topLevel.TranslatePoint(point, this)
            : null;
        if (localPoint is Point p)
            return Shape.FillContains(p);
        return false;
    }
}
