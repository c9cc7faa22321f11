using Pelritor.Core.Presets;
using SkiaSharp;

namespace Pelritor.Engines.Watermarks;

/// <summary>One copy of the mark: its centre on the page and its angle in degrees, clockwise.</summary>
internal readonly record struct WatermarkPlacement(SKPoint Centre, float Rotation);

/// <summary>
/// Where the watermark goes on a page, in page units (pt for PDF and A4, px for pictures): the
/// mark's size before and after rotation and every copy of it. The preview and the outputs both
/// draw this layout.
/// </summary>
internal sealed record WatermarkLayout(
    string[] Lines, float FontSize, float LineHeight, SKSize Size, SKSize Box, IReadOnlyList<WatermarkPlacement> Placements)
{
    /// <summary>The layout on a page of the given size; a logo's pixel size when the logo is drawn instead of the text.</summary>
    public static WatermarkLayout Compute(double pageWidth, double pageHeight, WatermarkOptions options, SKSizeI? logoSize)
    {
        var lines = options.Text.Replace("\r", "").Split('\n');
        float fontSize = 0, lineHeight = 0;
        SKSize size;
        if (logoSize is { } logo)
        {
            var aspect = (double)logo.Height / logo.Width;
            var width = options.UseRelativeSize ? pageWidth * options.RelativeSize / 100 : options.FontSize / aspect;
            size = new SKSize((float)width, (float)(width * aspect));
        }
        else
        {
            // Measured at 100 units and scaled: with linear metrics, widths grow in proportion to the size.
            using var font = Font(options, 100);
            var widest = lines.Max(line => font.MeasureText(line));
            fontSize = options.UseRelativeSize
                ? widest > 0 ? (float)(pageWidth * options.RelativeSize / 100 * 100 / widest) : 0
                : (float)options.FontSize;
            lineHeight = font.Spacing * fontSize / 100;
            size = new SKSize(widest * fontSize / 100, lineHeight * lines.Length);
        }

        var radians = options.Rotation * Math.PI / 180;
        var (cos, sin) = (Math.Abs(Math.Cos(radians)), Math.Abs(Math.Sin(radians)));
        var box = new SKSize((float)(size.Width * cos + size.Height * sin), (float)(size.Width * sin + size.Height * cos));
        var placements = new List<WatermarkPlacement>();
        if (size.Width > 0 && size.Height > 0)
        {
            // The positions run left to right, then top to bottom: column and row are 0, 1 or 2.
            var (row, column) = Math.DivRem((int)options.Position, 3);
            var (marginX, marginY) = (pageWidth * options.Margin / 100, pageHeight * options.Margin / 100);
            var centre = new SKPoint(
                (float)(marginX + (pageWidth - 2 * marginX - box.Width) * column / 2 + box.Width / 2),
                (float)(marginY + (pageHeight - 2 * marginY - box.Height) * row / 2 + box.Height / 2));
            if (!options.Tile)
            {
                placements.Add(new WatermarkPlacement(centre, (float)options.Rotation));
            }
            else
            {
                // A grid through the positioned mark, half a box apart, of the copies that reach onto the page.
                var (stepX, stepY) = (box.Width * 1.5, box.Height * 1.5);
                var fromX = (int)Math.Floor(-(centre.X + box.Width / 2) / stepX) + 1;
                var toX = (int)Math.Ceiling((pageWidth - centre.X + box.Width / 2) / stepX) - 1;
                var fromY = (int)Math.Floor(-(centre.Y + box.Height / 2) / stepY) + 1;
                var toY = (int)Math.Ceiling((pageHeight - centre.Y + box.Height / 2) / stepY) - 1;
                for (var y = fromY; y <= toY; y++)
                for (var x = fromX; x <= toX; x++)
                    placements.Add(new WatermarkPlacement(
                        new SKPoint((float)(centre.X + x * stepX), (float)(centre.Y + y * stepY)), (float)options.Rotation));
            }
        }
        return new WatermarkLayout(lines, fontSize, lineHeight, size, box, placements);
    }

    /// <summary>The options' font family, else the default typeface, at a size in page units.</summary>
    public static SKFont Font(WatermarkOptions options, float size) =>
        new(SKTypeface.FromFamilyName(options.FontFamily) ?? SKTypeface.Default, size) { LinearMetrics = true, Subpixel = true };
}
