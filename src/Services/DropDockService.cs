/*
 * Keeps a floating drop button window in step with the DropDock settings. Start subscribes to
 * settings changes and applies them at once, creating the window on first enable and routing its
 * events back here. Dropped files are reduced to distinct existing paths and passed to the menu
 * callback. A finished move is clamped to a screen and saved with that screen's origin and scale,
 * which Restore uses to place the window again when screens or scaling change. Save and window
 * failures set Error instead of throwing, and once Dispose has run the public methods return
 * early.
 */
using Avalonia;
using Avalonia.Controls;
using Pelritor.App.Views;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Core.Settings;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.ComponentModel;
using DropDockWindow = Pelritor.App.Views.DropDockWindow;

namespace Pelritor.App.Services;

public sealed class DropDockService : IDisposable
{
    private readonly UserDataStore _store;
    private readonly Action<PixelPoint, IReadOnlyList<string>> _openMenu;
    private readonly Action _openSettings;
    private readonly Func<DropDockWindow> _createWindow;
    private readonly ILogger _log;
    private DropDockWindow? _window;
    private bool _started;
    private bool _disposed;
    /// <summary>
    /// True while Reposition writes the window position. SavePosition ignores moves reported during
    /// that write, and Reposition cannot re-enter itself.
    /// </summary>
    private bool _placing;

    // Shown in Settings when the button could not be armed and enabling was rolled back, so
    // "nothing happened" is never mistaken for a working control. Null in the normal case.
    public string? Error { get; private set; }

    /// <summary>
    /// Adapts the app services into callbacks: a drop opens the radial menu collapsed at the drop
    /// point, and the settings request opens the main window on "toolbar".
    /// </summary>
    public DropDockService(UserDataStore store, ILocalizer loc, WindowService windows,
        RadialController radial, ILogger<DropDockService> log)
        : this(store, (at, files) => radial.ShowForFiles(at.X, at.Y, files, expanded: false),
            () => windows.ShowMain("toolbar"), () => new DropDockWindow(loc), log)
    {
    }

    internal DropDockService(UserDataStore store, Action<PixelPoint, IReadOnlyList<string>> openMenu,
        Action openSettings, Func<DropDockWindow> createWindow, ILogger? log = null)
    {
        _store = store;
        _openMenu = openMenu;
        _openSettings = openSettings;
        _createWindow = createWindow;
        _log = log ?? NullLogger.Instance;
    }

    internal DropDockWindow? Window => _window;

    public void Start()
    {
        if (_started || _disposed) return;
        _started = true;
        _store.SettingsChanged += OnSettingsChanged;
        // Applies the current settings immediately, so an already enabled button appears without
        // waiting for a change event.
        Apply();
    }

    public void SetEnabled(bool enabled)
    {
        if (_disposed) return;
        // Calling Start first means SetEnabled also works before Start, and the change handler is
        // attached only once.
        Start();
        _store.Settings.DropDock ??= new DropDockSettings();
        var previous = _store.Settings.DropDock.Enabled;
        _store.Settings.DropDock.Enabled = enabled;
        try
        {
            _store.SaveSettings();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _store.Settings.DropDock.Enabled = previous;
            _log.LogWarning(ex, "Could not save the floating file button setting");
            // Reapplies the restored value so the window matches what is still on disk. Error is
            // set after Apply because ApplyWindow clears it.
            Apply();
            Error = ex.Message;
        }
    }

    private void OnSettingsChanged(object? sender, EventArgs args) => Apply();

    private void Apply()
    {
        try
        {
            ApplyWindow();
        }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException or Win32Exception
            or NotSupportedException)
        {
            // The button is optional. A window-manager refusal must not leave Enabled=true with
            // no visible control; Settings then shows the failure instead of a dead switch.
            Error = ex.Message;
            _log.LogWarning(ex, "The floating file button is unavailable; the app remains usable");
            try { _window?.Hide(); } catch (InvalidOperationException) { }
        }
    }

    private void ApplyWindow()
    {
        if (_disposed) return;
        // Cleared on every apply, so a failure reported earlier disappears once a later apply
        // succeeds.
        Error = null;
        _store.Settings.DropDock ??= new DropDockSettings();
        _store.Settings.DropDock.Normalize();
        if (!_store.Settings.DropDock.Enabled)
        {
            _window?.ResetDragState();
            _window?.Hide();
            return;
        }
        // The window is created once and then reused, so its event handlers are attached only
        // once.
        if (_window is null)
        {
            _window = _createWindow();
            _window.FilesDropped += (at, files) => AcceptFiles(at, files);
            _window.SettingsRequested += () => _openSettings();
            // Hiding goes through SetEnabled(false), so the hidden state is saved rather than lost
            // on the next apply.
            _window.HideRequested += () => SetEnabled(false);
            _window.MoveCompleted += SavePosition;
            // Monitor/DPI changes need full-frame remapping, not merely a window.Position write.
            _window.ScalingChanged += (_, _) => Reposition();
            _window.Screens.Changed += OnScreensChanged;
        }
        // Show must come first, because Reposition does nothing while the window is not visible.
        if (!_window.IsVisible) _window.Show();
        Reposition();
    }

    /// <summary>
    /// A snapshot of the current screens. It requires a window, which every caller checks first.
    /// </summary>
    private IReadOnlyList<DropDockScreen> Screens() => _window!.Screens.All
        .Select(screen => new DropDockScreen(screen.WorkingArea, screen.Scaling, screen.IsPrimary))
        .ToArray();

    private void OnScreensChanged(object? sender, EventArgs args) => Reposition();

    private void Reposition()
    {
        // Skipped during a user drag so a restored position does not fight the pointer.
        if (_window is null || !_window.IsVisible || _placing || _window.IsMoving) return;
        _placing = true;
        try
        {
            _window.Position = DropDockPlacement.Restore(_store.Settings.DropDock, Screens());
        }
        finally
        {
            _placing = false;
        }
    }

    private void SavePosition(PixelPoint position)
    {
        if (_window is null || _disposed || _placing) return;
        var screens = Screens();
        // Screen choice: the one containing the point, else the primary, else the first. With no
        // screens at all, nothing is saved.
        var screen = screens.FirstOrDefault(item => item.Area.Contains(position)) ??
                     screens.FirstOrDefault(item => item.Primary) ??
                     screens.FirstOrDefault();
        if (screen is null) return;
        position = DropDockPlacement.Clamp(position, screen);
        _window.Position = position;
        var drop = _store.Settings.DropDock;
        drop.X = position.X;
        drop.Y = position.Y;
        // The screen origin and scale are stored beside the point so Restore can remap it when the
        // monitor layout or DPI differs later.
        drop.SavedScale = screen.Scale;
        drop.ScreenX = screen.Area.X;
        drop.ScreenY = screen.Area.Y;
        try
        {
            _store.SaveSettings();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Error = ex.Message;
            _log.LogWarning(ex, "Could not remember the floating file button position");
        }
    }

    internal bool AcceptFiles(PixelPoint at, IReadOnlyList<string> files)
    {
        // Returns false when the button is disposed, not started or disabled. The caller therefore
        // knows that no menu opened.
        if (_disposed || !_started || !_store.Settings.DropDock.Enabled) return false;
        // For example, an existing file listed twice plus a missing path gives one path. A list in
        // which no file exists returns false without opening the menu.
        var paths = files.Where(File.Exists).Distinct(FileSystemPaths.Comparer).ToArray();
        if (paths.Length == 0) return false;
        _log.LogInformation("Floating file button opened the chosen quick menu for {Count} file(s); awaiting an action", paths.Length);
        _openMenu(at, paths);
        return true;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Unsubscribes only when Start has subscribed, and the window is closed and dropped so a
        // later apply cannot reuse it.
        if (_started) _store.SettingsChanged -= OnSettingsChanged;
        if (_window is not null) _window.Screens.Changed -= OnScreensChanged;
        _window?.ResetDragState();
        _window?.Close();
        _window = null;
    }
}
