/*
 * Checks two small service rules with fixed inputs: the log throttle's per-kind interval, driven
 * by a hand-set clock, and the text a trigger gesture is shown as.
 */
using Pelritor.App.Services;
using Pelritor.Core.Settings;

namespace Pelritor.App.Tests;

public class ServiceRuleTests
{
    /// <summary>
    /// A TimeProvider whose current time is whatever the test sets, so the throttle sees exact
    /// seconds.
    /// </summary>
    private sealed class Clock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = DateTimeOffset.UnixEpoch;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    [Fact]
    public void TheLogThrottleLetsOneEventAKindThroughPerIntervalAndCountsTheRest()
    {
        var clock = new Clock();
        var throttle = new LogThrottle(TimeSpan.FromSeconds(10), clock);
        bool At(int seconds, string kind, out int held)
        {
            clock.Now = DateTimeOffset.UnixEpoch.AddSeconds(seconds);
            return throttle.TryEnter(kind, out held);
        }

        Assert.True(At(0, "disk", out var held));
        Assert.False(At(3, "disk", out _));
        Assert.True(At(4, "network", out _));
        Assert.False(At(6, "disk", out _));
        // Trace with a 10 s interval: disk passes at 0 and is held at 3 and 6. Network passes at 4
        // on its own count. Disk passes again at 11, reporting the 2 held.
        Assert.True(At(11, "disk", out held));
        Assert.Equal(2, held);
        Assert.Equal(" (2 more since the last one)", LogThrottle.HeldText(held));
        Assert.Equal("", LogThrottle.HeldText(0));
    }

    [Fact]
    public void GesturesReadAsModifiersThenButtonOrKey()
    {
        // Ctrl comes before Shift whatever order the flags are given in.
        Assert.Equal("Ctrl + Shift", GestureText.Modifiers(ModifierKeys.Shift | ModifierKeys.Control));
        Assert.Equal("Ctrl + Middle", GestureText.Describe(new TriggerGesture { Modifiers = ModifierKeys.Control, Button = TriggerButton.Middle }));
        Assert.Equal("— + Right", GestureText.Describe(new TriggerGesture { Button = TriggerButton.Right }));
        Assert.Equal("F8", GestureText.Describe(new TriggerGesture { Kind = TriggerKind.DedicatedKey, Key = "F8" }));
        Assert.Equal("Alt + ?", GestureText.Describe(new TriggerGesture { Kind = TriggerKind.DedicatedKey, Modifiers = ModifierKeys.Alt }));
    }
}
