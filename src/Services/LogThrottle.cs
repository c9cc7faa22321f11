using System.Threading;

namespace Pelritor.App.Services;

/// <summary>
/// Limits how often a recurring event for a given <c>kind</c> is logged, keeping a per-kind
/// count of events held back so the next one records how many were suppressed (<see cref="HeldText"/>).
/// The clock is injected so the window logic is testable without sleeping.
/// </summary>
internal sealed class LogThrottle
{
    private TimeSpan _interval;
    private readonly TimeProvider _time;
    /// <summary>
    /// Kept per kind; held counts build up between allowed events and are never pruned.
    /// </summary>
    private readonly Dictionary<string, (DateTimeOffset Last, int Held)> _kinds = new(StringComparer.Ordinal);
    private readonly Lock _lock = new();

    /// <summary>A <c>kind</c> can be emitted at most once per <paramref name="interval"/>.</summary>
    /// <param name="time">Clock to use; defaults to <see cref="TimeProvider.System"/>.</param>
    public LogThrottle(TimeSpan interval, TimeProvider? time = null)
    {
        _interval = interval;
        _time = time ?? TimeProvider.System;
    }

    /// <summary>
    /// Returns <c>true</c> when the <c>kind</c> is allowed now and records the allowance
    /// (resetting its held count); otherwise counts the event toward the next allowed one
    /// and returns <c>false</c>. <paramref name="held"/> is the count held back, for the first
    /// event through rather than zero.
    /// </summary>
    public bool TryEnter(string kind, out int held)
    {
        // The dictionary is shared by all callers, so each lookup and update happens under the
        // lock.
        using var _ = _lock.EnterScope();

        DateTimeOffset now = _time.GetUtcNow();
        // A kind seen for the first time always passes.
        if (_kinds.TryGetValue(kind, out (DateTimeOffset Last, int Held) entry) && now - entry.Last < _interval)
        {
            // Last stays at the last allowed time, so a steady stream still gets one event through
            // per interval.
            _kinds[kind] = (entry.Last, entry.Held + 1);
            held = 0;
            return false;
        }

        // With a 10 s interval, events at 0 s, 3 s, 6 s and 11 s give held 0, then two
        // suppressions, then held 2.
        held = entry.Held;
        _kinds[kind] = (now, 0);
        return true;
    }

    /// <summary>
    /// Text describing the events held back before the current one; empty when none were,
    /// so the first message of a burst reads as before.
    /// </summary>
    public static string HeldText(int held)
        => held <= 0
            ? string.Empty
            : $" ({held} more since the last one)";
}
