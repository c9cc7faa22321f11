/*
 * Binding converter that scales a percentage to a fraction, so 75 becomes 0.75.
 */
using Avalonia.Data.Converters;

namespace Pelritor.App.ViewModels.Pages;

public static class ToolbarConverters
{
    public static readonly IValueConverter Percent =
        new FuncValueConverter<double, double>(v => v / 100.0);
}
