/*
 * Paints a topmost test window whose backdrop is either colour stripes, black and white stripes or
 * a checkerboard, so other windows can be dragged over it to judge how legible they stay. The two
 * header buttons call the inner control's Move and NextMode. Each changes one field and
 * invalidates the control, and Render then redraws everything from those fields.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace Pelritor.App.Views;

/// <summary>
/// Real desktop backdrop used to validate interface contrast over
/// arbitrary foreground content.
/// </summary>
internal sealed class BackdropProbeWindow : Window
{
    public BackdropProbeWindow()
    {
        Title = "Hex File · Fondo real de prueba";
        Width = 640;
        Height = 700;
        Topmost = true;
        var pattern = new Pattern();
        var moveButton = new Button { Content = "Mover las franjas", Margin = new(0, 8, 8, 0) };
        moveButton.Click += (_, _) => pattern.Move();
        var modeButton = new Button { Content = "Cambiar fondo", Margin = new(0, 8, 0, 0) };
        modeButton.Click += (_, _) => pattern.NextMode();
        // The pattern is added last so the DockPanel fills the remaining space below the header
        // with it.
        Content = new DockPanel
        {
            Children =
            {
                new StackPanel
                {
                    Background = Brushes.White,
                    Margin = new(0),
                    [DockPanel.DockProperty] = Dock.Top,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "Fondo real: las letras y franjas deben seguir visibles, suavizadas sólo bajo las piezas.",
                            FontSize = 16,
                            TextWrapping = TextWrapping.Wrap,
                            Foreground = Brushes.Black,
                            Margin = new(16, 12, 16, 0)
                        },
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Margin = new(16, 0, 16, 12),
                            Children =
                            {
                                moveButton,
                                modeButton
                            }
                        }
                    }
                },
                pattern
            }
        };
    }

    private sealed class Pattern : Control
    {
        /// <summary>
        /// Stripe shift in pixels, always from 0 to 639.
        /// </summary>
        private int _offset;
        /// <summary>
        /// 0 draws coloured stripes, 1 black and white stripes, and 2 a checkerboard with no text.
        /// </summary>
        private int _mode;
        private readonly IBrush[] _colors =
        {
            new SolidColorBrush(Color.Parse("#157FDE")),
            new SolidColorBrush(Color.Parse("#F6BE38")),
            new SolidColorBrush(Color.Parse("#D83D64")),
            new SolidColorBrush(Color.Parse("#6DCEAD"))
        };
        private readonly Typeface _font = new("Segoe UI", FontStyle.Normal, FontWeight.Bold, FontStretch.Normal);

        /// <summary>
        /// Repeated presses step through 0, 95, 190 and so on up to 570, then wrap to 665 % 640 =
        /// 25.
        /// </summary>
        public void Move() { _offset = (_offset + 95) % 640; InvalidateVisual(); }
        public void NextMode() { _mode = (_mode + 1) % 3; InvalidateVisual(); }

        public override void Render(DrawingContext context)
        {
            base.Render(context);
            // Bounds is relative to the parent, so its origin is zeroed to cover the control's own
            // area.
            context.FillRectangle(Brushes.White, Bounds.WithX(0).WithY(0));
            double width = Bounds.Width, height = Bounds.Height;
            if (_mode == 2)
            {
                // A 12-pixel cell is black when the sum of its column and row indexes is even.
                for (double y = 0; y < height; y += 12)
                for (double x = 0; x < width; x += 12)
                    if (((int)(x / 12) + (int)(y / 12)) % 2 == 0)
                        context.FillRectangle(Brushes.Black, new Rect(x, y, 12, 12));
                return;
            }
            // Stripes are 160 wide and start at offset - 640, so the left edge stays covered for
            // any offset. Adding 8 keeps the colour index non-negative when i is -4.
            for (int i = -4; i < 9; i++)
                context.FillRectangle(_mode == 0 ? _colors[(i + 8) % _colors.Length] : i % 2 == 0 ? Brushes.Black : Brushes.White,
                    new Rect(i * 160 + _offset, 0, 160, height));
            for (double y = 18; y < height; y += 155)
            {
                var white = new FormattedText("HEX FILE  0123", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, _font, 72, Brushes.White);
                var black = new FormattedText("HEX FILE  0123", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, _font, 72, Brushes.Black);
                // The black copy, drawn first and 2 pixels lower right, acts as a shadow. The text
                // moves a third as far as the stripes.
                context.DrawText(black, new Point(20 - _offset / 3d + 2, y + 2));
                context.DrawText(white, new Point(20 - _offset / 3d, y));
            }
        }
    }
}
