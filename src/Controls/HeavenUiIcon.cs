/*
 * Draws a line-art icon chosen by Key. Each render picks a path string on a 24-by-24 grid, parses
 * it, scales it to the control's bounds and strokes it with the Stroke brush. A change to Key or
 * Stroke triggers a redraw.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Pelritor.App.Controls;

public sealed class HeavenUiIcon : Control
{
    public static readonly StyledProperty<string?> KeyProperty =
        AvaloniaProperty.Register<HeavenUiIcon, string?>(nameof(Key));

    public static readonly StyledProperty<IBrush?> StrokeProperty =
        AvaloniaProperty.Register<HeavenUiIcon, IBrush?>(nameof(Stroke), Brushes.Black);

    static HeavenUiIcon()
    {
        // Without this registration, setting Key or Stroke would store the value but leave the old
        // drawing on screen.
        AffectsRender<HeavenUiIcon>(KeyProperty, StrokeProperty);
    }

    public string? Key { get => GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
    public IBrush? Stroke { get => GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        // A null or unknown key falls through to the discard arm, and "general" and "settings"
        // share one shape.
        var path = Key switch
        {
            "home" => "M3 10 L12 3 L21 10 M5 9 V21 H10 V14 H14 V21 H19 V9",
            "jobs" => "M5 3 H15 L19 7 V21 H5 Z M14 3 V8 H19 M8 12 H16 M8 16 H13",
            "toolbar" => "M12 3 A9 9 0 1 1 11.99 3 M12 3 V8 M20 7.5 L15.5 10 M20 16.5 L15.5 14 M12 21 V16 M4 16.5 L8.5 14 M4 7.5 L8.5 10 M10 8.5 H14 L16 12 L14 15.5 H10 L8 12 Z",
            "engines" => "M7 7 H17 V17 H7 Z M10 10 H14 V14 H10 Z M9 3 V7 M15 3 V7 M9 17 V21 M15 17 V21 M3 9 H7 M3 15 H7 M17 9 H21 M17 15 H21",
            "general" or "settings" => "M4 6 H20 M4 12 H20 M4 18 H20 M8 3 V9 M16 9 V15 M9 15 V21",
            "triggers" => "M4 5 H20 Q22 5 22 7 V17 Q22 19 20 19 H4 Q2 19 2 17 V7 Q2 5 4 5 Z M6 9 H6.1 M10 9 H10.1 M14 9 H14.1 M18 9 H18.1 M6 13 H6.1 M10 13 H10.1 M14 13 H14.1 M18 13 H18.1 M7 16 H17",
            "about" => "M12 3 A9 9 0 1 1 11.99 3 M12 10 V17 M12 7 H12.02",
            "folder" => "M3 7 Q3 5 5 5 H10 L12 8 H20 Q22 8 21.5 10 L20 19 H4 L2 10 Q1.5 8 4 8 H12 M4 19 L6 10 H21",
            "plus" => "M12 4 V20 M4 12 H20",
            "close" => "M6 6 L18 18 M18 6 L6 18",
            "check" => "M5 12 L10 17 L20 6",
            "arrow" => "M4 12 H20 M14 6 L20 12 L14 18",
            "image" => "M5 3 H19 Q21 3 21 5 V19 Q21 21 19 21 H5 Q3 21 3 19 V5 Q3 3 5 3 Z M4 17 L9 11 L13 15 L16 12 L21 18 M16 7 A1.5 1.5 0 1 1 15.99 7",
            "video" => "M4 5 H20 V19 H4 Z M4 9 H20 M4 15 H20 M8 5 V19 M16 5 V19",
            _ => "M5 3 H14 L19 8 V21 H5 Z M14 3 V8 H19 M8 12 H15 M8 16 H14"
        };

        // Width and height scale separately, so a non-square control stretches the icon, while a
        // 48-by-48 control doubles every coordinate.
        using var _ = context.PushTransform(Matrix.CreateScale(Bounds.Width / 24, Bounds.Height / 24));
        context.DrawGeometry(null, new Pen(Stroke, 1.75, null, PenLineCap.Round, PenLineJoin.Round), Geometry.Parse(path));
    }
}
