using Pelritor.Core.Settings;

using CommunityToolkit.Mvvm.ComponentModel;

namespace Pelritor.App.Services;

/// <summary>
/// The one Simple/Advanced switch. Presentation decides which controls are shown;
/// persisted features outside this surface remain configured and active.
/// </summary>
public sealed partial class SettingsExperienceService : ObservableObject
{
	private readonly UserDataStore _store;

	public SettingsExperienceService(UserDataStore store)
	{
		_store = store;
		// Assigning the field directly skips the change handler, so loading does not immediately
		// save again.
		_isAdvanced = store.Settings.AdvancedSettings;
	}

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsSimple))]
	private bool _isAdvanced;

	public bool IsSimple => !IsAdvanced;

	/// <summary>
	/// Every toggle writes the setting through and saves at once; no batching.
	/// </summary>
	partial void OnIsAdvancedChanged(bool value)
	{
		_store.Settings.AdvancedSettings = value;
		_store.SaveSettings();
	}
}
