using System.Diagnostics;
using Pelritor.Core.Conversion;
using Pelritor.Engines.Infrastructure;
using Pelritor.Platform.Windows;
using Microsoft.Extensions.Logging;

namespace Pelritor.App.Services;

/// <summary>
/// Returns memory to the operating system once conversion work has stopped, and reports how
/// large the process is.
/// </summary>
/// <remarks>
/// <para>
/// A conversion leaves large arrays on the heap, and the .NET heap does not give freed memory
/// back on its own, so the process would sit at its peak until this frees it.
/// </para>
/// <para>
/// Trims are requested after each job and issued once the queue has stayed idle for a short quiet
/// period, so several jobs make one trim rather than one each.
/// </para>
/// </remarks>
public sealed class MemoryTrimmer : IDisposable
{
    public static readonly TimeSpan IdleDelay = TimeSpan.FromSeconds(30);

    private readonly Func<bool> _busy;
    private readonly Action _trim;
    private readonly TimeSpan _delay;
    private readonly Timer _timer;

    private readonly Lock _lock = new();
    private bool _requested;
    private bool _disposed;
    private int _trims;

    public MemoryTrimmer(JobQueue queue, ILogger<MemoryTrimmer> log)
        : this(() => queue.IsBusy, () => Trim(log), IdleDelay)
    {
        // Every finished job restarts the quiet period.
        queue.JobFinished += (_, _) => Request();
    }

    /// <summary>For tests: injectable busy-check, trim action and delay.</summary>
    internal MemoryTrimmer(Func<bool> busy, Action trim, TimeSpan delay)
    {
        _busy = busy;
        _trim = trim;
        _delay = delay;
        // Created without a due time, so it never fires until the first Request.
        _timer = new Timer(_ => OnQuiet());
    }

    /// <summary>How many trims have run; for tests.</summary>
    internal int Trims => Volatile.Read(ref _trims);

    /// <summary>Asks for a trim once the work queue is quiet. No-op after <see cref="Dispose"/>.</summary>
    public void Request()
    {
        using var _ = _lock.EnterScope();
        if (_disposed)
        {
            return;
        }
        _requested = true;
        // Each request pushes the timer back by the full delay, so a run of jobs yields one trim
        // after the last.
        _timer.Change(_delay, Timeout.InfiniteTimeSpan);
    }

    private void OnQuiet()
    {
        using (_lock.EnterScope())
        {
            // A callback can still arrive after Dispose, or after a trim has already cleared the
            // request.
            if (!_requested || _disposed)
            {
                return;
            }
            if (_busy())
            {
                // Something came along after the jobs; leave the memory in place and look again.
                _timer.Change(_delay, Timeout.InfiniteTimeSpan);
                return;
            }
            // Cleared before the trim runs, so a Request arriving during the trim sets it again
            // and gets a later trim.
            _requested = false;
        }
        // Runs outside the lock so Request callers are not held up by blocking full collections.
        _trim();
        Interlocked.Increment(ref _trims);
    }

    /// <summary>
    /// Forces a full collection twice and trims the working set, then logs
    /// how large the process was before and after.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Finalizers run between the two collections, so objects they release are reclaimed by the
    /// second pass.
    /// </para>
    /// </remarks>
    internal static void Trim(ILogger log)
    {
        try
        {
            var stopwatch = Stopwatch.StartNew();
            // Measured before engines release their caches, so the log shows the whole effect.
            long before = PrivateMegabytes();

            // Engines let go of their caches first so the collections can reclaim them.
            EngineCaches.Release();

            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: false);
            GC.WaitForPendingFinalizers();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: false);

            // Comes after the collections so the pages they freed can leave the working set.
            ProcessMemory.TrimWorkingSet();

            log.LogInformation(
                "Trimmed memory: private {Before} MB → {After} MB (managed heap {Heap} MB) in {Elapsed} ms",
                before, PrivateMegabytes(), GC.GetTotalMemory(false) / (1024L * 1024), stopwatch.ElapsedMilliseconds);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // A failed trim costs memory, not data; it is logged and the process carries on.
            log.LogWarning(ex, "Could not trim memory");
        }
    }

    private static long PrivateMegabytes()
    {
        using Process process = Process.GetCurrentProcess();
        // Integer division truncates; 1.9 MB reports as 1.
        return process.PrivateMemorySize64 / (1024L * 1024);
    }

    public void Dispose()
    {
        using var _ = _lock.EnterScope();
        _disposed = true;
        // Done under the lock that Request also takes, so Request never re-arms a disposed timer.
        _timer.Dispose();
    }
}
