/*
 * Checks MainWindowWorkArea.Fit, which takes a screen area in pixels, a scaling factor, the wanted
 * client size, a minimum size, an extra size and a position. It returns the size, minimum and
 * position the window should use. The margin is 16 dip, converted to pixels by the scaling.
 */
using Avalonia;
using Pelritor.App.Views;

namespace Pelritor.App.Tests;

public class WorkAreaTests
{
    private static readonly PixelRect Screen = new(0, 0, 1920, 1080);
    private static readonly Size Minimum = new(760, 560);

    [Fact]
    public void AWindowThatFitsKeepsItsSizeAndPlace()
    {
        var fit = MainWindowWorkArea.Fit(Screen, 1, new Size(1180, 800), Minimum, default, new PixelPoint(100, 50));

        Assert.Equal(new MainWindowFit(new Size(1180, 800), Minimum, new PixelPoint(100, 50)), fit);
    }

    [Fact]
    public void AnOversizedWindowShrinksInsideTheMarginAndMovesOnScreen()
    {
        // At scaling 1.5 the 16 dip margin is 24 pixels: (1080 - 48) / 1.5 = 688 dip of height.
        var fit = MainWindowWorkArea.Fit(Screen, 1.5, new Size(1180, 800), Minimum, default, new PixelPoint(-200, 900));

        // The width stays at 1180 because (1920 − 48) / 1.5 = 1248 dip is enough room.
        Assert.Equal(new Size(1180, 688), fit.ClientSize);
        Assert.Equal(new Size(760, 560), fit.MinimumSize);
        // A position off-screen is moved to the 24 px margin.
        Assert.Equal(new PixelPoint(24, 24), fit.Position);
    }

    [Fact]
    public void AScreenSmallerThanTheMinimumLowersTheMinimum()
    {
        // At scale 1 the width is 800 − 32 = 768; the height is 600 − 32 − 30 = 538. The minimum
        // width 760 still fits, but the minimum height drops to 538.
        var fit = MainWindowWorkArea.Fit(new PixelRect(0, 0, 800, 600), 1, new Size(1180, 800), Minimum, new Size(0, 30), default);

        Assert.Equal(new Size(768, 538), fit.ClientSize);
        Assert.Equal(new Size(760, 538), fit.MinimumSize);
    }

    [Fact]
    public void AnEmptyAreaOrAnUnusableScaleChangesNothing()
    {
        var size = new Size(1180, 800);
        Assert.Equal(new MainWindowFit(size, Minimum, new PixelPoint(5, 5)), MainWindowWorkArea.Fit(default, 1, size, Minimum, default, new PixelPoint(5, 5)));
        // A NaN scaling returns the inputs unchanged.
        Assert.Equal(new MainWindowFit(size, Minimum, default), MainWindowWorkArea.Fit(Screen, double.NaN, size, Minimum, default, default));
    }
}
