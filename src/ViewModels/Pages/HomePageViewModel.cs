/*
 * Collects the paths to convert, a recipe and a quality, and runs one conversion at a time through
 * ConversionService while keeping a list of recent conversions. The PickerBusy and IsConverting
 * flags combine into IsIdle, and the generated notifications re-check Convert, ClearSelection and
 * RemoveFolder whenever either flag changes. Every job the queue finishes is posted to the UI
 * thread, put first in RecentHistory, trimmed to HistoryLength and written back to the store's id
 * list. An edited draft overrides the selected recipe until the recipe selection changes again,
 * and GetConversionDraft clones whichever of the two is current.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelritor.App.Services;
using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;
using Pelritor.Persistence;
using Microsoft.Extensions.Logging;

namespace Pelritor.App.ViewModels.Pages;

public sealed record HomeSelectedFile(string Path, string Name, string Kind);

public sealed record HomeRecipe(Preset Preset, string Label);

/// <summary>
/// The home page: the files to convert, the recipe, destination and quality, the running
/// conversion and the recent ones.
/// </summary>
public sealed partial class HomePageViewModel : ObservableObject
{
    /// <summary>How many finished conversions the recent list keeps.</summary>
    private const int HistoryLength = 20;

    private readonly UserDataStore _store;
    private readonly ILocalizer _loc;
    private readonly IPlatformServices _platform;
    private readonly ConversionService _conversions;
    private readonly IJobJournal _journal;
    private readonly ElevationService _elevation;
    private readonly ILogger<HomePageViewModel> _log;
    /// <summary>
    /// Null until SetDestination is called; while null, DestinationDisplay shows the
    /// home.destination_beside text and Convert passes null to Start.
    /// </summary>
    private string? _destination;
    /// <summary>
    /// Set by SetEditedDraft and cleared by OnSelectedRecipeChanged; while set, it wins over
    /// SelectedRecipe's preset in GetConversionDraft.
    /// </summary>
    private Preset? _editedDraft;
    /// <summary>
    /// Replaced, not added to, by each AddSelectedFiles call, so RequestFormat only names the
    /// unknown extensions from the latest add.
    /// </summary>
    private IReadOnlyList<string> _unknownExtensions = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdle), nameof(CanEditSelection), nameof(CanEditFolders))]
    [NotifyCanExecuteChangedFor(nameof(ConvertCommand), nameof(ClearSelectionCommand), nameof(RemoveFolderCommand))]
    private bool _pickerBusy;

    /// <summary>
    /// Only this flag notifies CancelCommand, because Cancel's CanExecute reads IsConverting
    /// directly.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdle), nameof(CanEditSelection), nameof(CanEditFolders))]
    [NotifyCanExecuteChangedFor(nameof(ConvertCommand), nameof(ClearSelectionCommand), nameof(RemoveFolderCommand), nameof(CancelCommand))]
    private bool _isConverting;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasActiveJob))]
    private JobViewModel? _activeJob;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConvertCommand))]
    private HomeRecipe? _selectedRecipe;

    [ObservableProperty] private double _quality = 90;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private bool _hasFormatRequest;

    public HomePageViewModel(UserDataStore store, ILocalizer loc, IPlatformServices platform, ConversionService conversions,
        JobQueue queue, IJobJournal journal, ElevationService elevation, ILogger<HomePageViewModel> log)
    {
        _store = store;
        _loc = loc;
        _platform = platform;
        _conversions = conversions;
        _journal = journal;
        _elevation = elevation;
        _log = log;
        // Setting SelectedRecipe runs OnSelectedRecipeChanged, which replaces the default quality
        // of 90 with the first recipe's quality; with no recipes it stays null and Convert stays
        // disabled.
        Recipes = RecipesFromStore();
        SelectedRecipe = Recipes.FirstOrDefault();
        // These properties are computed from SelectedFiles rather than stored, so every add,
        // remove or clear must raise them by hand.
        SelectedFiles.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(HasNoSelection));
            OnPropertyChanged(nameof(SelectionSummary));
            OnPropertyChanged(nameof(ConvertButtonText));
            ConvertCommand.NotifyCanExecuteChanged();
        };
        // Stored history ids are matched against the 200 most recent journal entries; ids not
        // found there are dropped, and the rest keep the store's order.
        var jobs = journal.ReadRecent(200).ToDictionary(job => job.Id);
        foreach (var id in store.History)
            if (jobs.TryGetValue(id, out var job))
                RecentHistory.Add(new HistoryItemViewModel(job, loc, platform, conversions, journal));
        RecentHistory.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasNoHistory));
        // Every finished job, from this page, the quick menu or a retry, becomes a recent entry.
        queue.JobFinished += (_, job) =>
        {
            // Only AddHistory is posted, because it changes collections bound to the view.
            var stored = job.ToStored(loc);
            Dispatcher.UIThread.Post(() => AddHistory(stored));
        };
        // A job retried from either page is offered no second Retry.
        journal.RecoveryStarted += (_, id) => Dispatcher.UIThread.Post(() =>
        {
            foreach (var item in RecentHistory.Where(item => item.Id == id)) item.CanRetry = false;
        });
        elevation.PropertyChanged += (_, _) => OnPropertyChanged(nameof(ElevatedRestartFailed));
    }

    public string Title => _loc["home.title"];
    public string Subtitle => _loc["home.subtitle"];

    public bool ShowAccessibilityHint => _platform.NeedsAccessibilityPermission;
    public bool IsElevated => _elevation.State.IsElevated;
    public bool ElevatedRestartFailed => _elevation.RestartFailed;

    public ObservableCollection<HomeSelectedFile> SelectedFiles { get; } = [];
    public bool HasSelection => SelectedFiles.Count > 0;
    public bool HasNoSelection => !HasSelection;
    public string SelectionSummary => _loc.Format("home.selection_summary", SelectedFiles.Count);

    public IReadOnlyList<HomeRecipe> Recipes { get; private set; }

    public string DestinationDisplay => _destination ?? _loc["home.destination_beside"];

    public bool IsIdle => !PickerBusy && !IsConverting;
    public bool CanEditSelection => IsIdle;

    /// <summary>The file rows' name for <see cref="CanEditSelection"/>.</summary>
    public bool CanEditFolders => CanEditSelection;

    public bool HasActiveJob => ActiveJob is not null;
    public string ConvertButtonText => _loc.Format("home.convert_count", SelectedFiles.Count);

    public ObservableCollection<HistoryItemViewModel> RecentHistory { get; } = [];
    public bool HasNoHistory => RecentHistory.Count == 0;

    /// <summary>Shown in the status line, where a notice about the selection goes.</summary>
    public string? SelectionNotice
    {
        set => StatusMessage = value;
    }

    /// <summary>
    /// Adds the files and folders not yet selected. Those no converter takes are left out and
    /// named in the status line, with a link to ask for their format.
    /// </summary>
    public void AddSelectedFiles(IEnumerable<string> paths)
    {
        // For ["a.png", "./a.png", "gone.png"] where gone.png does not exist, both other paths
        // resolve to the same full path and only one is kept; a path already in SelectedFiles adds
        // nothing.
        var added = paths.Where(ConversionService.Exists).Select(Path.GetFullPath)
            .Where(path => SelectedFiles.All(file => !FileSystemPaths.Comparer.Equals(file.Path, path))).Distinct(FileSystemPaths.Comparer).ToList();
        _unknownExtensions = FormatRequest.UnknownExtensions(added);
        foreach (var path in added)
        {
            // Paths that FormatRegistry does not detect are left out of the selection; Kind holds
            // the detected format's Id, and trimming the trailing separator makes a folder path
            // such as "pics/" show as "pics".
            if (FormatRegistry.Detect(path) is { } format)
                SelectedFiles.Add(new HomeSelectedFile(path, Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar)), format.Id));
        }
        HasFormatRequest = _unknownExtensions.Count > 0;
        // A later add with only known formats clears an earlier unknown-format notice.
        StatusMessage = HasFormatRequest ? _loc.Format("home.unknown_formats", FormatRequest.Label(_unknownExtensions)) : null;
        _log.LogInformation("{Added} file(s) selected, {Unknown} format(s) unknown", added.Count, _unknownExtensions.Count);
    }

    public void SetDestination(string folder)
    {
        _destination = folder;
        OnPropertyChanged(nameof(DestinationDisplay));
    }

    /// <summary>A copy of the chosen recipe, or of its edited version, with the quality set here.</summary>
    public Preset? GetConversionDraft()
    {
        // Returns null when there is neither an edited draft nor a selected recipe. Math.Round
        // rounds halves to even, so a quality of 89.5 gives 90 and 88.5 gives 88.
        if ((_editedDraft ?? SelectedRecipe?.Preset)?.Clone() is not { } draft) return null;
        draft.Quality = (int)Math.Round(Quality);
        return draft;
    }

    /// <summary>Converts with the edited recipe from now on; the editor has stored it too.</summary>
    public void SetEditedDraft(Preset draft)
    {
        var id = draft.Id;
        // The list is rebuilt from the store so that the edited recipe and its new label show.
        Recipes = RecipesFromStore();
        OnPropertyChanged(nameof(Recipes));
        // Keeps the current selection when the id is not found. Assigning SelectedRecipe can run
        // OnSelectedRecipeChanged, which clears the draft and resets Quality, so the draft and
        // Quality must be set after this line.
        SelectedRecipe = Recipes.FirstOrDefault(recipe => recipe.Preset.Id == id) ?? SelectedRecipe;
        _editedDraft = draft;
        Quality = draft.Quality;
    }

    partial void OnSelectedRecipeChanged(HomeRecipe? value)
    {
        _editedDraft = null;
        if (value is not null) Quality = value.Preset.Quality;
    }

    private bool CanConvert => HasSelection && IsIdle && SelectedRecipe is not null;

    [RelayCommand(CanExecute = nameof(CanConvert))]
    private async Task Convert()
    {
        // The null-forgiving call holds because CanConvert requires SelectedRecipe. ActiveJob is
        // not cleared afterwards, so the finished job stays on display.
        var job = ActiveJob = _conversions.Start(SelectedFiles.Select(file => file.Path).ToList(), GetConversionDraft()!, _destination);
        IsConverting = true;
        StatusMessage = null;
        HasFormatRequest = false;
        // Cancel only signals the job; the flags and status are reset here once Completion ends,
        // whether the job finished or was cancelled.
        await job.Job.Completion;
        IsConverting = false;
        StatusMessage = job.StatusText;
    }

    [RelayCommand(CanExecute = nameof(IsConverting))]
    private void Cancel() => ActiveJob?.Cancel();

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private void ClearSelection()
    {
        SelectedFiles.Clear();
        HasFormatRequest = false;
        StatusMessage = null;
    }

    [RelayCommand(CanExecute = nameof(CanEditFolders))]
    private void RemoveFolder(HomeSelectedFile? file)
    {
        // Removes a row of any kind, file or folder; a null parameter is ignored.
        if (file is not null) SelectedFiles.Remove(file);
    }

    [RelayCommand]
    private void ClearHistory()
    {
        // The shown list and the stored ids are both emptied before saving, so the next start also
        // shows no history.
        RecentHistory.Clear();
        _store.History.Clear();
        SaveHistory();
    }

    [RelayCommand]
    private void RequestFormat() => _platform.OpenUrl(FormatRequest.Url(_unknownExtensions));

    [RelayCommand]
    private void OpenAccessibility() => _platform.OpenAccessibilitySettings();

    [RelayCommand]
    private void RestartWithoutElevation() => _elevation.RestartWithoutAdministratorRights();

    private void AddHistory(StoredJob job)
    {
        // Newest first; once the list holds more than 20 entries, the oldest are removed from the
        // end.
        RecentHistory.Insert(0, new HistoryItemViewModel(job, _loc, _platform, _conversions, _journal));
        while (RecentHistory.Count > HistoryLength) RecentHistory.RemoveAt(RecentHistory.Count - 1);
        // The store is rewritten in the displayed order because the constructor rebuilds the list
        // from these ids in this order.
        _store.History.Clear();
        _store.History.AddRange(RecentHistory.Select(item => item.Id));
        SaveHistory();
    }

    private void SaveHistory()
    {
        try
        {
            // Only IO and permission errors are caught and logged; any other exception reaches the
            // caller.
            _store.SaveHistory();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The list still shows; it is only not kept for the next start.
            _log.LogWarning(ex, "Could not save the recent conversions");
        }
    }

    /// <summary>
    /// Group presets are left out; each label comes from the localizer's display name for the
    /// preset.
    /// </summary>
    private List<HomeRecipe> RecipesFromStore() => _store.Presets.Where(preset => !preset.IsGroup)
        .Select(preset => new HomeRecipe(preset, _loc.DisplayName(preset))).ToList();
}
