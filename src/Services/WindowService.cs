using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Pelritor.App.ViewModels;
using Pelritor.App.Views;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;

namespace Pelritor.App.Services;

/// <summary>Opens the main window's pages and the program's dialogs.</summary>
public sealed class WindowService(UserDataStore store, ILocalizer loc)
{
    private EngineSetupWindow? _engineSetup;

    /// <summary>
    /// Edits the draft in the modal preset editor; true when it was saved into the draft, false when
    /// cancelled with the draft unchanged. A saved draft of a stored preset is stored too.
    /// </summary>
    public async Task<bool> EditPresetAsync(Preset draft, Window owner)
    {
        var saved = await new PresetEditorWindow { DataContext = new PresetEditorViewModel(draft, loc) }.ShowDialog<bool>(owner);
        var stored = store.Presets.FindIndex(preset => preset.Id == draft.Id);
        if (saved && stored >= 0)
        {
            store.Presets[stored] = draft.Clone();
            store.SavePresets();
        }
        return saved;
    }

    /// <summary>Edits a group in the modal group editor; true when it was applied or deleted, false when cancelled.</summary>
    public Task<bool> EditGroupAsync(GroupEditorViewModel editor, Window owner) =>
        new GroupEditorWindow { DataContext = editor }.ShowDialog<bool>(owner);

    /// <summary>
    /// Shows the engine setup window, one at a time and not modal, since downloads go on after it
    /// closes; once it was closed it no longer opens at start.
    /// </summary>
    public void ShowEngineSetup()
    {
        if (_engineSetup is not null)
        {
            _engineSetup.Activate();
            return;
        }
        _engineSetup = new EngineSetupWindow { DataContext = new EngineSetupViewModel(AppHost.Get<EngineDownloadService>(), loc) };
        _engineSetup.Closed += (_, _) =>
        {
            _engineSetup = null;
            store.Settings.EngineSetupClosed = true;
            store.SaveSettings();
        };
        _engineSetup.Show();
    }

    /// <summary>Brings the main window to the front on the page with this key.</summary>
    public void ShowMain(string pageId)
    {
        App.ShowMainWindow();
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: MainWindow main })
            main.Navigate(pageId);
    }
}
