/*
 * Wraps a toolbar profile as a list row that shows its localized name, preset count and fallback
 * flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Pelritor.Core.Localization;
using Pelritor.Core.Profiles;

namespace Pelritor.App.ViewModels.Pages;

public sealed partial class ProfileItemViewModel : ObservableObject
{
    [ObservableProperty] private string _name;
    public ProfileItemViewModel(ToolbarProfile profile, ILocalizer loc)
    { Profile = profile; _name = loc.DisplayName(profile); }
    public ToolbarProfile Profile { get; }
    public string Count => $"{Profile.PresetIds.Count}";
    public bool IsMixed => Profile.IsFallback;
    /// <summary>
    /// Call this after the language or the profile's contents change. Count and IsMixed are
    /// computed, so they need explicit change notices.
    /// </summary>
    public void Refresh(ILocalizer loc) { Name = loc.DisplayName(Profile); OnPropertyChanged(nameof(Count)); OnPropertyChanged(nameof(IsMixed)); }
}
