/*
 * Edits one texture layer in percentages and turns it back into the settings model as clamped
 * fractions. The owning list passes in three callbacks: one for any edit, one for a move by -1 or
 * 1, and one for removal. The list must call SetPosition after each reorder so the numbering and
 * the move commands stay correct.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.Core.Settings;

namespace Pelritor.App.ViewModels.Pages;

/// <summary>One editable texture layer with individual enable, opacity, scale and offset controls.</summary>
public sealed partial class TextureLayerEditorViewModel : ObservableObject
{
    private string _textureId;
    private readonly string _defaultName;
    private readonly string _importedName;
    private readonly Action _changed;
    private readonly Action<TextureLayerEditorViewModel, int> _move;
    private readonly Action<TextureLayerEditorViewModel> _remove;
    [ObservableProperty] private bool _enabled;
    [ObservableProperty] private double _opacityPercent;
    [ObservableProperty] private double _scalePercent;
    [ObservableProperty] private double _offsetXPercent;
    [ObservableProperty] private double _offsetYPercent;
    [ObservableProperty] private int _number;
    [ObservableProperty] private bool _isExpanded;
    /// <summary>
    /// Set on the first SetPosition call, so only the first placement decides expansion and later
    /// moves keep the user's expanded state.
    /// </summary>
    private bool _positioned;
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(MoveUpCommand))] private bool _canMoveUp;
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(MoveDownCommand))] private bool _canMoveDown;

    public TextureLayerEditorViewModel(QuickMenuTextureLayer layer, string defaultName, string importedName,
        Action changed, Action<TextureLayerEditorViewModel, int> move, Action<TextureLayerEditorViewModel> remove)
    {
        _textureId = layer.TextureId;
        _defaultName = defaultName;
        _importedName = importedName;
        _changed = changed;
        _move = move;
        _remove = remove;
        _enabled = layer.Enabled;
        // Model values are fractions and the editor uses percent, so an opacity of 0.5 shows as
        // 50.
        _opacityPercent = layer.Opacity * 100;
        _scalePercent = layer.Scale * 100;
        _offsetXPercent = layer.OffsetX * 100;
        _offsetYPercent = layer.OffsetY * 100;
    }

    /// <summary>
    /// Only the default texture id shows the default label; any other id counts as imported.
    /// </summary>
    public string SourceName => _textureId == QuickMenuAppearance.DefaultTexture ? _defaultName : _importedName;
    partial void OnEnabledChanged(bool value) => _changed();
    partial void OnOpacityPercentChanged(double value) => _changed();
    partial void OnScalePercentChanged(double value) => _changed();
    partial void OnOffsetXPercentChanged(double value) => _changed();
    partial void OnOffsetYPercentChanged(double value) => _changed();

    public void SetPosition(int index, int count)
    {
        Number = index + 1;
        CanMoveUp = index > 0;
        // With a count of 3, index 2 gives 3 < 3, which is false, so the last layer cannot move
        // down.
        CanMoveDown = index + 1 < count;
        if (!_positioned) { IsExpanded = index == 0; _positioned = true; }
    }

    public void ReplaceTexture(string id)
    {
        // SourceName has no observable backing field, so changing the id needs a manual notice
        // before the owner is told.
        _textureId = id;
        OnPropertyChanged(nameof(SourceName));
        _changed();
    }

    /// <summary>
    /// Each value is clamped, so a scale of 500 percent becomes 4 and an offset of -150 percent
    /// becomes -1.
    /// </summary>
    public QuickMenuTextureLayer ToModel() => new()
    {
        TextureId = _textureId, Enabled = Enabled,
        Opacity = Math.Clamp(OpacityPercent / 100, 0, 1),
        Scale = Math.Clamp(ScalePercent / 100, .25, 4),
        OffsetX = Math.Clamp(OffsetXPercent / 100, -1, 1),
        OffsetY = Math.Clamp(OffsetYPercent / 100, -1, 1)
    };

    [RelayCommand(CanExecute = nameof(CanMoveUp))] private void MoveUp() => _move(this, -1);
    [RelayCommand(CanExecute = nameof(CanMoveDown))] private void MoveDown() => _move(this, 1);
    [RelayCommand] private void Remove() => _remove(this);
}
