/*
 * A labeled numeric input whose label, unit, value, range and step are exposed as styled
 * properties, and whose input grid switches between a one-row and a two-row layout as its width
 * changes. Each size change calls FitFields, which rebuilds the layout only when the compact state
 * actually flips.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace Pelritor.App.Controls;

public partial class AppearanceNumberField : UserControl
{
    public static readonly Avalonia.StyledProperty<string> LabelProperty =
        Avalonia.AvaloniaProperty.Register<AppearanceNumberField, string>(nameof(Label), "");

    public static readonly Avalonia.StyledProperty<string> UnitProperty =
        Avalonia.AvaloniaProperty.Register<AppearanceNumberField, string>(nameof(Unit), "");

    /// <summary>
    /// TwoWay is the default, so bindings that don't set a mode write user edits back to their
    /// source.
    /// </summary>
    public static readonly Avalonia.StyledProperty<double> ValueProperty =
        Avalonia.AvaloniaProperty.Register<AppearanceNumberField, double>(
            nameof(Value), 0, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly Avalonia.StyledProperty<double> MinimumProperty =
        Avalonia.AvaloniaProperty.Register<AppearanceNumberField, double>(nameof(Minimum), 0);

    /// <summary>
    /// With these defaults the range is 0 to 100, stepped by Increment's default of 1.
    /// </summary>
    public static readonly Avalonia.StyledProperty<double> MaximumProperty =
        Avalonia.AvaloniaProperty.Register<AppearanceNumberField, double>(nameof(Maximum), 100);

    public static readonly Avalonia.StyledProperty<double> IncrementProperty =
        Avalonia.AvaloniaProperty.Register<AppearanceNumberField, double>(nameof(Increment), 1);

    public string Label
    {
        get => GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string Unit
    {
        get => GetValue(UnitProperty);
        set => SetValue(UnitProperty, value);
    }

    public double Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double Minimum
    {
        get => GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public double Maximum
    {
        get => GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public double Increment
    {
        get => GetValue(IncrementProperty);
        set => SetValue(IncrementProperty, value);
    }

    /// <summary>
    /// Null until the first resize, so the first FitFields call always applies a layout. After that
    /// it records which layout is current.
    /// </summary>
    private bool? _compact;

    public AppearanceNumberField()
    {
        InitializeComponent();
        // The layout depends on Bounds, so it is recomputed after each size change rather than in
        // the constructor.
        SizeChanged += (_, _) => FitFields();
    }

    // Keeps slider, number box and unit on one row for normal widths; below 400 pixels the
    // number box and unit share the first row and the slider moves to a second row.
    private void FitFields()
    {
        var compact = Bounds.Width < 400;
        // Returning early when nothing changed avoids replacing the grid definitions on every
        // resize.
        if (_compact == compact) return;
        _compact = compact;
        // At width 500 the columns are star, a 16 gap, a 152-wide value box, an 8 gap and the
        // unit. At 350 they are a star-width value box, an 8 gap and the unit.
        InputGrid.ColumnDefinitions = new ColumnDefinitions(
            compact ? "*,8,Auto" : "*,16,152,8,Auto");
        InputGrid.RowDefinitions = new RowDefinitions(compact ? "Auto,8,Auto" : "Auto");
        Grid.SetColumn(ValueInput, compact ? 0 : 2);
        Grid.SetColumn(UnitLabel, compact ? 2 : 4);
        // In compact mode row 1 is the 8-pixel gap, so the slider goes to row 2 and spans all
        // three columns.
        Grid.SetRow(RangeInput, compact ? 2 : 0);
        Grid.SetColumnSpan(RangeInput, compact ? 3 : 1);
    }

}
