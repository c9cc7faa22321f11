/*
 * Turns a top-level window into a dock that accepts file drops on its button shape and can be
 * dragged around the screen. Drag-and-drop handlers toggle a "drop-hot" class while files hover
 * over the shape, and raise FilesDropped with the window's screen centre and the local paths.
 * Tunnel-level pointer handlers share the press point, start position and moving flags. A move
 * starts only after a small threshold, captures the pointer, and ends through release, capture
 * loss or Escape, each raising MoveCompleted. Alt+arrow keys nudge the window in scaled steps.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Pelritor.App.Services;
using Pelritor.Core.Localization;

namespace Pelritor.App.Views;

/// <summary>Top-level dock. Pure mechanics: taking dropped files, moving itself.</summary>
public partial class DropDockWindow : Window
{
    /// <summary>
    /// Screen point of a left press inside the button shape; null means no drag is pending.
    /// </summary>
    PixelPoint? _pressAt;
    /// <summary>
    /// Window position at press time; every drag position is computed from it.
    /// </summary>
    PixelPoint _startAt;
    IPointer? _movePointer;
    bool _moving;
    /// <summary>
    /// Guards EndMove against re-entry, since releasing capture can raise PointerCaptureLost, which
    /// calls EndMove again.
    /// </summary>
    bool _endingMove;

    public bool IsMoving => _moving;
    public bool IsDropHot => DockFrame.Classes.Contains("drop-hot");
    public event Action<PixelPoint, IReadOnlyList<string>>? FilesDropped;
    public event Action<PixelPoint>? MoveCompleted;
    public event Action? SettingsRequested;
    public event Action? HideRequested;

    public DropDockWindow() : this(null) { }
    public DropDockWindow(ILocalizer? loc)
    {
        InitializeComponent();
        Pelritor.App.Services.Motion.Track(this);
        DockFrame.Clip = DockButton.Shape;
        DockButton.Clip = DockButton.Shape;
        DragDrop.SetAllowDrop(DockFrame, true);
        DragDrop.AddDragEnterHandler(DockFrame, (_, e) => UpdateDrag(e));
        DragDrop.AddDragOverHandler(DockFrame, (_, e) => UpdateDrag(e));
        DragDrop.AddDragLeaveHandler(DockFrame, (_, _) => ResetDragState());
        DragDrop.AddDropHandler(DockFrame, OnDrop);
        // Tunnel routing with handledEventsToo lets the window see presses even when a child
        // button handles them.
        AddHandler(PointerPressedEvent, OnPress, Avalonia.Interactivity.RoutingStrategies.Tunnel, true);
        AddHandler(PointerMovedEvent, OnMove, Avalonia.Interactivity.RoutingStrategies.Tunnel, true);
        AddHandler(PointerReleasedEvent, OnRelease,
            Avalonia.Interactivity.RoutingStrategies.Tunnel, true);
        AddHandler(PointerCaptureLostEvent, (_, e) =>
        {
            if (ReferenceEquals(e.Source, this))
            {
                EndMove();
            }
        }, Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble, true);
        // Hiding the window clears the hover highlight so it isn't still shown on the next show.
        PropertyChanged += (_, change) =>
        {
            if (change.Property == IsVisibleProperty && !IsVisible)
            {
                ResetDragState();
            }
        };
    }

    void UpdateDrag(DragEventArgs args)
    {
        // Accepted only when the pointer is inside the button's shape and the data offers files.
        var accepted = DockButton.Shape.FillContains(args.GetPosition(DockFrame)) &&
            DraggedFiles.Offered(args.DataTransfer);
        DockFrame.Classes.Set("drop-hot", accepted);
        args.DragEffects = accepted ? DragDropEffects.Copy : DragDropEffects.None;
        args.Handled = true;
    }

    void OnDrop(object? sender, DragEventArgs args)
    {
        ResetDragState();
        // A drop outside the shape yields no paths, so no effect is reported and no event fires.
        var paths = DockButton.Shape.FillContains(args.GetPosition(DockFrame))
            ? DraggedFiles.Local(args.DataTransfer) : Array.Empty<string>();
        args.DragEffects = paths.Count > 0 ? DragDropEffects.Copy : DragDropEffects.None;
        args.Handled = true;
        if (paths.Count > 0)
        {
            FilesDropped?.Invoke(this.PointToScreen(new Point(Bounds.Width / 2,
                Bounds.Height / 2)), paths);
        }
    }

    public void ResetDragState()
    {
        DockFrame.Classes.Remove("drop-hot");
    }

    void OnOpenSettings(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
    {
        // Settings are requested only while no drag-move is active.
        if (!_moving)
        {
            SettingsRequested?.Invoke();
        }

        args.Handled = true;
    }
    void OnHide(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
    {
        ResetDragState();
        HideRequested?.Invoke();
        args.Handled = true;
    }

    void OnPress(object? sender, PointerPressedEventArgs args)
    {
        if (!args.GetCurrentPoint(this).Properties.IsLeftButtonPressed ||
            !DockButton.Shape.FillContains(args.GetPosition(DockFrame)))
        {
            return;
        }

        _pressAt = this.PointToScreen(args.GetPosition(this));
        _startAt = Position;
    }

    void OnMove(object? sender, PointerEventArgs args)
    {
        // Needs a pending press and the left button still held.
        if (_pressAt is not { } pressAt || !args.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }

        var point = this.PointToScreen(args.GetPosition(this));
        var deltaX = point.X - pressAt.X;
        var deltaY = point.Y - pressAt.Y;
        // The threshold is the sum of absolute deltas against 5 times the scaling; at scaling 2, a
        // delta of (6, 3) totals 9 and is under 10, so nothing moves yet. Once moving, the
        // threshold no longer applies.
        if (!_moving && Math.Abs(deltaX) + Math.Abs(deltaY) < 5 * RenderScaling)
        {
            return;
        }

        _moving = true;
        _movePointer = args.Pointer;
        args.Pointer.Capture(this);
        // Position is start plus total delta, not added step by step.
        Position = new PixelPoint(_startAt.X + deltaX, _startAt.Y + deltaY);
        args.Handled = true;
    }

    void OnRelease(object? sender, PointerReleasedEventArgs args)
    {
        // Cleared on every release, so a click without a drag leaves nothing pending.
        _pressAt = null;
        if (!_moving)
        {
            return;
        }

        args.Handled = true;
        EndMove();
    }

    void EndMove()
    {
        if (!_moving || _endingMove)
        {
            return;
        }

        _endingMove = true;
        _moving = false;
        _pressAt = null;
        var pointer = _movePointer;
        _movePointer = null;
        try
        {
            // Capture is released only if this window still holds it.
            if (ReferenceEquals(pointer?.Captured, this))
            {
                pointer!.Capture(null);
            }
            MoveCompleted?.Invoke(Position);
        }
        finally
        {
            _endingMove = false;
        }
    }

    protected override void OnKeyDown(KeyEventArgs args)
    {
        base.OnKeyDown(args);
        // Escape ends the move where the window is now, reporting that place rather than the
        // start.
        if (args.Key == Key.Escape)
        {
            ResetDragState();
            EndMove();
            args.Handled = true;
            return;
        }
        var modified = (args.KeyModifiers & KeyModifiers.Alt) != 0 &&
            args.Key is Key.Left or Key.Right or Key.Up or Key.Down;
        if (modified)
        {
            // The step is 8 scaled units, rounded; at scaling 1.25 it is 10 pixels.
            var step = (int)Math.Round(8 * RenderScaling);
            var moved = new PixelPoint(
                Position.X + (args.Key == Key.Left ? -step : args.Key == Key.Right ? step : 0),
                Position.Y + (args.Key == Key.Up ? -step : args.Key == Key.Down ? step : 0));
            Position = moved;
            // Each nudge is a complete move, reported at once with the computed place (X11's Position lags).
            MoveCompleted?.Invoke(moved);
            args.Handled = true;
        }
    }
}
