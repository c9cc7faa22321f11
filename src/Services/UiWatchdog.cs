using Microsoft.Extensions.Logging;

namespace Pelritor.App.Services;

/// <summary>
/// Detects when the UI thread has stopped pumping messages and records how long.
/// Every <see cref="Interval"/> a ping is posted to the UI thread; the next
/// timer tick measures how long that ping waited. If it has waited longer than
/// the threshold the stall is reported once, and reported again
/// - with the measured duration - when the UI thread finally answers.
/// </summary>
internal sealed class UiWatchdog : IDisposable
{
    /// <summary>How often the watchdog looks at the UI thread.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromSeconds(1);

    /// <summary>How long a ping may go unanswered before it counts as a stall.</summary>
    public static readonly TimeSpan DefaultThreshold = TimeSpan.FromSeconds(5);

    private readonly Action<Action> _post;
    private readonly ILogger _log;
    private readonly TimeProvider _time;
    private readonly TimeSpan _threshold;
    private readonly Lock _lock = new();

    /// <summary>
    /// A non-null value means one ping is in flight; no second ping is posted until Pong clears it,
    /// so a stalled UI thread never piles up pings.
    /// </summary>
    private DateTimeOffset? _pingSentAt;
    private bool _reported;
    private ITimer? _timer;

    public UiWatchdog(Action<Action> post, ILogger log, TimeProvider? time = null, TimeSpan? threshold = null)
    {
        _post = post;
        _log = log;
        _time = time ?? TimeProvider.System;
        _threshold = threshold ?? DefaultThreshold;
    }

    /// <summary>Starts the watchdog. Calling it again has no effect.</summary>
    public void Start()
    {
        _timer ??= _time.CreateTimer(_ => Tick(), null, Interval, Interval);
    }

    /// <summary>One watchdog cycle. Runs on the timer's thread.</summary>
    internal void Tick()
    {
        lock (_lock)
        {
            if (_pingSentAt is { } earlier)
            {
                var waited = _time.GetUtcNow() - earlier;
                // Reported once per stall. With the defaults, a ping sent at 1 s is first seen
                // over 5 s at the 7 s tick, when it has waited 6 s.
                if (!_reported && waited > _threshold)
                {
                    _reported = true;
                    _log.LogWarning("UI thread blocked for {Seconds:0} s", waited.TotalSeconds);
                }

                return;
            }

            _pingSentAt = _time.GetUtcNow();
        }

        // Posting happens outside the lock so that a post which waits for Pong cannot block on the
        // lock Pong needs.
        try
        {
            _post(Pong);
        }
        catch (InvalidOperationException)
        {
            // The ping could not be posted; allow the next tick to try again.
            lock (_lock)
                _pingSentAt = null;
        }
    }

    private void Pong()
    {
        lock (_lock)
        {
            // Recovery is logged only if the stall was reported.
            if (_reported && _pingSentAt is { } sent)
                _log.LogInformation("UI thread responsive again after {Seconds:0.0} s",
                    (_time.GetUtcNow() - sent).TotalSeconds);

            // Clearing lets the next tick post a fresh ping.
            _pingSentAt = null;
            _reported = false;
        }
    }

    public void Dispose()
    {
        _timer?.Dispose();
        _timer = null;
    }
}
