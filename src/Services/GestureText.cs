using Pelritor.Core.Settings;

namespace Pelritor.App.Services;

/// <summary>
/// Readable text for modifier keys and trigger gestures.
/// </summary>
public static class GestureText
{
    /// <summary>"Ctrl + Alt", or "—" when nothing is held.</summary>
    public static string Modifiers(ModifierKeys modifiers)
    {
        // Output order is always Ctrl, Alt, Shift, Meta, whatever order the flags were set in;
        // macOS gets its own symbols.
        var parts = new List<string>();
        if (modifiers.HasFlag(ModifierKeys.Control))
            parts.Add(OperatingSystem.IsMacOS() ? "⌃" : "Ctrl");
        if (modifiers.HasFlag(ModifierKeys.Alt))
            parts.Add(OperatingSystem.IsMacOS() ? "⌥ Option" : "Alt");
        if (modifiers.HasFlag(ModifierKeys.Shift))
            parts.Add("Shift");
        if (modifiers.HasFlag(ModifierKeys.Meta))
            parts.Add(OperatingSystem.IsMacOS() ? "⌘" : "Win");
        return parts.Count == 0 ? "—" : string.Join(" + ", parts);
    }

    /// <summary>
    /// Readable form of a whole trigger: the modifiers followed by the mouse
    /// button or the key name.
    /// </summary>
    public static string Describe(TriggerGesture gesture)
    {
        var modifiers = Modifiers(gesture.Modifiers);
        // Mouse triggers always carry the modifier text, including the "—" placeholder when
        // nothing is held.
        if (gesture.Kind != TriggerKind.DedicatedKey)
            return $"{modifiers} + {gesture.Button}";
        // A bare key shows alone ("—" if unset); with modifiers an unset key shows as "?".
        return gesture.Modifiers == ModifierKeys.None
            ? gesture.Key ?? "—"
            : $"{modifiers} + {gesture.Key ?? "?"}";
    }
}
