using Avalonia.Controls;

namespace Pelritor.App.Views;

/// <summary>
/// Body of the dedicated preset editor window, bound to
/// <see cref="Pelritor.App.ViewModels.PresetEditorViewModel"/>; the window's
/// own Save / Cancel buttons sit below it.
/// </summary>
public partial class PresetEditorView : UserControl
{
}
