using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.App.Services;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;

namespace Pelritor.App.ViewModels;

/// <summary>A preset in a group, with its name and the format it makes.</summary>
public sealed record GroupMember(string PresetId, string Name, string Caption);

/// <summary>
/// Lets you provide a group of several presets and run them one after another, under a single
/// toolbar button. The group is a <see cref="Preset"/> with <see cref="PresetKind.Group"/> and
/// <see cref="Preset.SubPresetIds"/>; this window only builds one.
/// </summary>
public sealed partial class GroupEditorViewModel : ObservableObject
{
    private readonly Preset _group;
    private readonly UserDataStore _store;
    private readonly ILocalizer _loc;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid), nameof(NameError))]
    private string _name;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddCommand))]
    private Choice<string>? _toAdd;

    /// <summary>Presets in the group, in the order they run.</summary>
    public ObservableCollection<GroupMember> Members { get; } = new();

    /// <summary>Presets that can still be added.</summary>
    public ObservableCollection<Choice<string>> Available { get; } = new();

    /// <param name="group">An existing group (a detached copy for the dialog's <c>snapshot</c>) or a new one.</param>
    /// <param name="store">Catalog of all presets — group or not — from where candidates are drawn.</param>
    /// <param name="loc">Culture for messages.</param>
    /// <param name="isNew">New group? — then what you're providing is discarded if you cancel (there's no button to delete it).</param>
    public GroupEditorViewModel(Preset group, UserDataStore store, ILocalizer loc, bool isNew = false)
    {
        _group = group;
        _store = store;
        _loc = loc;
        IsNew = isNew;

        _name = loc.DisplayName(group);

        foreach (var id in group.SubPresetIds)
        {
            var preset = store.FindPreset(id);
            // A group inside a group isn't allowed.
            if (preset is not null && !preset.IsGroup)
            {
                Members.Add(MemberOf(preset));
            }
        }

        // Subscribed only after the initial members are loaded, so the constructor calls Refresh
        // once itself; every later add, remove or move recomputes the candidates and the bound
        // flags.
        Members.CollectionChanged += (_, _) => Refresh();
        Refresh();
    }

    /// <summary>Provides a new group. Same dialog; when there's no button to delete this way.</summary>
    public bool IsNew { get; }

    /// <summary>
    /// Can it be deleted with the button in the window? False when <see cref="IsNew"/> — there's nothing to delete.
    /// </summary>
    public bool CanDelete => !IsNew;

    /// <summary>Has the group reached its maximum of six members?</summary>
    public bool IsFull => Members.Count >= 6;

    public bool IsEmpty => Members.Count == 0;

    public string MembersTitle => _loc.Format("group.members", Members.Count, 6);

    public string FullNote => _loc.Format("group.full", 6);

    /// <summary>Error in the name, in the current language; <c>null</c> if it's OK.</summary>
    public string? NameError => string.IsNullOrWhiteSpace(Name) ? _loc["presets.name_required"] : null;

    /// <summary>Has to have a name and at least one member — a group that does nothing makes no sense.</summary>
    public bool IsValid => NameError is null
        && Members.Count > 0;

    /// <summary>
    /// Records that the group has been deleted. The dialog closes and does <b>not</b> store the
    /// window's edits over it — it would bring it back.
    /// </summary>
    public bool Deleted { get; private set; }

    [RelayCommand(CanExecute = nameof(CanAdd))]
    private void Add()
    {
        // The chosen preset may have left the catalog since the list was built; then nothing is
        // added and the selection stays.
        if (ToAdd is null || _store.FindPreset(ToAdd.Value) is not { } preset)
        {
            return;
        }

        Members.Add(MemberOf(preset));
        // Clearing the selection disables Add until another candidate is picked, and the refreshed
        // Available no longer holds this preset anyway.
        ToAdd = null;
    }

    /// <summary>
    /// Six is the cap checked by IsFull; Refresh re-raises this after each change so Add turns off
    /// at the sixth member.
    /// </summary>
    private bool CanAdd() => ToAdd is not null && !IsFull;

    [RelayCommand]
    private void Remove(GroupMember member) => Members.Remove(member);

    [RelayCommand(CanExecute = nameof(CanMoveUp))]
    private void MoveUp(GroupMember member) => Move(member, -1);

    [RelayCommand(CanExecute = nameof(CanMoveDown))]
    private void MoveDown(GroupMember member) => Move(member, +1);

    private bool CanMoveUp(GroupMember? member) => member is not null && Members.IndexOf(member) > 0;

    private bool CanMoveDown(GroupMember? member)
    {
        if (member is null)
        {
            return false;
        }

        var index = Members.IndexOf(member);
        return index >= 0 && index < Members.Count - 1;
    }

    private void Move(GroupMember member, int by)
    {
        var from = Members.IndexOf(member);
        var to = from + by;

        // An index of -1 means the member is no longer in the list; moves past either end are
        // ignored, so a stale button press does nothing.
        if (from >= 0 && to >= 0 && to < Members.Count)
        {
            Members.Move(from, to);
        }
    }

    /// <summary>
    /// Passes the edits to the group. Returns <c>false</c> when <see cref="IsValid"/> is false, with
    /// nothing stored.
    /// </summary>
    public bool Apply()
    {
        if (!IsValid)
        {
            return false;
        }

        // A group named by a localization key keeps that key unless the user typed something other
        // than its translated name, so it still follows the language.
        if (_group.NameKey is null || Name.Trim() != _loc.DisplayName(_group))
        {
            _group.Name = Name.Trim();
        }

        _group.Kind = PresetKind.Group;
        _group.TargetFormat = "group";
        // Replaces the whole list, so member order here is the run order; Members already excludes
        // groups and duplicates.
        _group.SubPresetIds = Members.Select(m => m.PresetId).ToList();
        return true;
    }

    /// <summary>
    /// Deletes the group: removes it from the catalog and with that from every profile.
    /// The member presets themselves are kept.
    /// </summary>
    public void Delete()
    {
        // The member presets are left in the catalog; only references to the group itself are
        // dropped from profiles.
        _store.Presets.Remove(_group);

        foreach (var profile in _store.Profiles)
        {
            profile.PresetIds.Remove(_group.Id);
        }

        Deleted = true;
    }

    /// <summary>Asks for confirmation before losing the group.</summary>
    public string DeleteConfirmation => _loc.Format("group.delete_confirm", _loc.DisplayName(_group));

    /// <summary>
    /// Available candidates: every preset that is not a group, and that is not already a member — a group is a list
    /// of operations <i>distinct</i>. Recomputed whenever the group changes.
    /// </summary>
    private void Refresh()
    {
        // Ids already used are excluded, so a preset can appear at most once in a group.
        var taken = Members.Select(m => m.PresetId).ToHashSet();

        Available.Clear();
        foreach (var preset in _store.Presets.Where(p => !p.IsGroup && !taken.Contains(p.Id)))
        {
            Available.Add(new(preset.Id, _loc.DisplayName(preset), CaptionOf(preset)));
        }

        OnPropertyChanged(nameof(IsFull));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(MembersTitle));
        OnPropertyChanged(nameof(IsValid));

        AddCommand.NotifyCanExecuteChanged();
        // Moving changes which members are first or last, so the move buttons must be re-evaluated
        // on every change, not only on count changes.
        MoveUpCommand.NotifyCanExecuteChanged();
        MoveDownCommand.NotifyCanExecuteChanged();
    }

    private GroupMember MemberOf(Preset preset)
        => new(preset.Id, _loc.DisplayName(preset), CaptionOf(preset));

    /// <summary>The destination format of the operation, as shown in the lists.</summary>
    private string CaptionOf(Preset preset) => preset.TargetFormat == "*"
        ? _loc["donut.same_format"]
        : FormatLabels.NameOf(_loc, preset.TargetFormat);
}
