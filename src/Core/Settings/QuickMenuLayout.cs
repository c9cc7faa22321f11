namespace Pelritor.Core.Settings;

/// <summary>How the quick menu lays out its entries: the ring, or one of the other shapes.</summary>
public enum QuickMenuLayout
{
    Donut,
    SplitArc,
    Rosette,
    Vertical,
    Grid,
    Capsule,
    Clover,
    DockRibbon,
    InterlacedArt
}
