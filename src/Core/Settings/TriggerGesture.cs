namespace Pelritor.Core.Settings;

[Flags]
public enum ModifierKeys
{
    None = 0,
    Control = 1,
    Alt = 2,
    Shift = 4,
    Meta = 8
}

public enum TriggerKind
{
    MouseButton,
    DedicatedKey
}

public enum TriggerButton
{
    Middle,
    Right,
    XButton1,
    XButton2
}

/// <summary>What opens the quick menu: modifiers held with a mouse button, or a key.</summary>
public sealed class TriggerGesture
{
    public TriggerKind Kind { get; set; }
    public ModifierKeys Modifiers { get; set; }
    public TriggerButton Button { get; set; }
    public string? Key { get; set; }
}
