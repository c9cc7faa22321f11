/*
 * Tests the quick menu's geometry and control. DonutGeometry.HitTest maps a point on a ring to
 * what it lands on, and QuickMenuGeometry maps points to entries for every other layout. A
 * DonutMenu in a real window turns mouse clicks into ItemChosen or DismissRequested. The hit tests
 * are pure calculations; the last test runs the control on the headless platform.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Pelritor.App.Controls;
using Pelritor.Core.Settings;

namespace Pelritor.App.Tests;

/// <summary>The quick menu: what a point lands on in each layout, and what a click on the control raises.</summary>
public class QuickMenuTests
{
    private static double Degrees(double angle) => angle * Math.PI / 180;

    [Fact]
    public void TheRingTellsWhatAPointLandsOn()
    {
        // Radius 150: the ring runs from 67.5 to 150, the hub to 62.5, the band from 155 to 200;
        // the edit button sits at (200, 231.25) with the page buttons 31.9 to either side.
        var center = new Point(200, 200);
        var ring = new DonutRing(center, 150, 4, [0, 0, 2, 0], Paged: true);
        // Places a point at the given distance and angle from the centre, then hit-tests it.
        DonutHit Hit(double radius, double degrees) => DonutGeometry.HitTest(ring, DonutGeometry.PointAt(center, radius, Degrees(degrees)));

        Assert.Equal(new DonutHit(DonutHitKind.Center), DonutGeometry.HitTest(ring, new Point(200, 185)));
        Assert.Equal(new DonutHit(DonutHitKind.Segment, 1), Hit(110, 90));
        // With the group at six o'clock around 180, entry 1 is met at 90 and entry 0 at 350.
        Assert.Equal(new DonutHit(DonutHitKind.Segment, 0), Hit(110, 350));
        // The group at six o'clock shows its two members outside it, the first on the half nearer entry 1.
        Assert.Equal(new DonutHit(DonutHitKind.SubSegment, 2, 0), Hit(178, 160));
        Assert.Equal(new DonutHit(DonutHitKind.SubSegment, 2, 1), Hit(178, 200));
        // 178 is inside the band, but only the group shows members there, so a point away from the
        // group is Outside.
        Assert.Equal(new DonutHit(DonutHitKind.Outside), Hit(178, 90));
        Assert.Equal(new DonutHit(DonutHitKind.Outside), Hit(210, 180));
        Assert.Equal(new DonutHit(DonutHitKind.EditButton), DonutGeometry.HitTest(ring, new Point(200, 231)));
        Assert.Equal(new DonutHit(DonutHitKind.PagePrevious), DonutGeometry.HitTest(ring, new Point(168, 231)));
        Assert.Equal(new DonutHit(DonutHitKind.PageNext), DonutGeometry.HitTest(ring, new Point(232, 231)));
        // (310, 200) is 110 from the centre, which is in the ring. With no entries, it reports
        // EmptyRing.
        Assert.Equal(new DonutHit(DonutHitKind.EmptyRing), DonutGeometry.HitTest(ring with { Count = 0 }, new Point(310, 200)));

        var progress = ring with { InProgress = true };
        Assert.Equal(new DonutHit(DonutHitKind.ProgressRing), DonutGeometry.HitTest(progress, new Point(310, 200)));
        Assert.Equal(new DonutHit(DonutHitKind.ProgressCancel), DonutGeometry.HitTest(progress, new Point(200, 231)));
        // While a conversion is in progress, the edit button becomes Cancel and the page buttons
        // are gone, so their spot counts as the centre.
        Assert.Equal(new DonutHit(DonutHitKind.Center), DonutGeometry.HitTest(progress, new Point(232, 231)));
    }

    [AvaloniaFact]
    public void EveryOtherLayoutFindsTheEntryUnderAPoint()
    {
        foreach (var layout in Enum.GetValues<QuickMenuLayout>().Where(layout => layout != QuickMenuLayout.Donut))
        {
            var size = QuickMenuGeometry.SizeFor(layout, 150);
            var menu = QuickMenuGeometry.Create(layout, size, 150, 6, 8);
            for (var index = 0; index < 6; index++)
                Assert.Equal(index, menu.IndexAt(menu.Regions[index].TextBounds.Center));
            Assert.Equal(-1, menu.IndexAt(new Point(size.Width - 1, size.Height - 1)));
        }
    }

    [AvaloniaFact]
    public void AClickChoosesAnEnabledEntryAndOutsideDismisses()
    {
        DonutItem Item(string id, bool enabled = true) => new() { Id = id, Label = id, IsEnabled = enabled };
        DonutItem[] items = [Item("jpg"), Item("png"), Item("pdf", enabled: false), Item("zip")];
        var menu = new DonutMenu { Items = items, OuterRadius = 100 };
        var window = new Window { Content = menu, SizeToContent = SizeToContent.WidthAndHeight };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var chosen = new List<DonutItem>();
        var dismissed = 0;
        menu.ItemChosen += (_, item) => chosen.Add(item);
        menu.DismissRequested += (_, _) => dismissed++;
        var center = new Point(menu.Bounds.Width / 2, menu.Bounds.Height / 2);
        void Click(Point point)
        {
            var onWindow = menu.TranslatePoint(point, window)!.Value;
            window.MouseDown(onWindow, MouseButton.Left);
            window.MouseUp(onWindow, MouseButton.Left);
        }

        // With OuterRadius 100, a point 75 from the centre lies on the ring. The point to the
        // right is png; the one below is the disabled pdf, which raises nothing.
        Click(center + new Vector(75, 0));
        Click(center + new Vector(0, 75));
        Assert.Equal([items[1]], chosen);
        Assert.Equal(0, dismissed);
        // The menu's top-left corner is outside the ring, so the click asks to dismiss.
        Click(new Point(3, 3));
        Assert.Equal(1, dismissed);
        window.Close();
    }
}
