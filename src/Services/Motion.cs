using Avalonia.Controls;

namespace Pelritor.App.Services;

/// <summary>
/// Whether the program animates. Tracked windows carry the class "reduced-motion" while the user,
/// in the theme or in the system, asks for less motion, so their styles can drop transitions.
/// </summary>
public static class Motion
{
    private static readonly List<Window> Windows = [];
    private static bool _reduceMotion;
    private static Func<bool> _platformPrefersReducedMotion = () => false;

    public static bool IsReduced => _reduceMotion || _platformPrefersReducedMotion();

    public static void Configure(bool reduceMotion, Func<bool> platformPrefersReducedMotion)
    {
        _reduceMotion = reduceMotion;
        _platformPrefersReducedMotion = platformPrefersReducedMotion;
        var reduced = IsReduced;
        foreach (var window in Windows)
            window.Classes.Set("reduced-motion", reduced);
    }

    public static void Track(Window window)
    {
        Windows.Add(window);
        window.Classes.Set("reduced-motion", IsReduced);
        window.Closed += (_, _) => Windows.Remove(window);
    }
}
