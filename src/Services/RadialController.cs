using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Pelritor.App.Controls;
using Pelritor.App.ViewModels;
using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Localization;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;

namespace Pelritor.App.Services;

/// <summary>
/// The quick menu: a borderless window around a point that offers the recipes of the profile made
/// for the files, drawn with the saved appearance and layout, converts the files with the one
/// chosen and shows the job in its ring.
/// </summary>
public sealed class RadialController(UserDataStore store, ILocalizer loc, ConverterCatalog catalog,
    ConversionService conversions, WindowService windows, QuickMenuAppearanceLibrary appearances)
{
    private Window? _window;
    private IReadOnlyList<string> _files = [];
    private IReadOnlyList<JobViewModel> _running = [];

    /// <summary>The menu now open, if any.</summary>
    internal DonutMenu? Menu { get; private set; }

    /// <summary>Opens the menu centred on a point in screen pixels, moved as far as it takes to stay on the screen.</summary>
    public void ShowForFiles(int x, int y, IReadOnlyList<string> files, bool expanded)
    {
        _window?.Close();
        _files = files;
        _running = [];
        var items = ItemsFor(files);
        var kinds = files.Select(file => FormatRegistry.ExtensionOf(file).ToUpperInvariant()).Distinct().ToList();
        var appearance = appearances.Current;
        var menu = Menu = new DonutMenu
        {
            Items = items,
            Layout = store.Settings.QuickMenuLayout,
            Appearance = appearance,
            GroupsExpanded = expanded,
            ButtonColor = Color.TryParse(store.Settings.Theme.Accent, out var accent) ? accent : Color.Parse("#7F77DD"),
            CenterTitle = items.Count == 0 ? loc["quickmenu.empty"]
                : kinds.Count == 1 && kinds[0].Length > 0 ? $"{kinds[0]} × {files.Count}"
                : loc.Format("quickmenu.files", files.Count)
        };
        var window = _window = new Window
        {
            Title = loc["quickmenu.title"],
            WindowDecorations = WindowDecorations.None,
            Background = Brushes.Transparent,
            TransparencyLevelHint = appearance is { LayeredEnabled: true, DesktopBlur: true, BackdropBlur: > 0 }
                ? [WindowTransparencyLevel.Blur, WindowTransparencyLevel.Transparent]
                : [WindowTransparencyLevel.Transparent],
            Topmost = true,
            ShowInTaskbar = false,
            CanResize = false,
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.Manual,
            Content = menu
        };
        Motion.Track(window);
        menu.Measure(Size.Infinity);
        var point = new PixelPoint(x, y);
        var screen = window.Screens.ScreenFromPoint(point) ?? window.Screens.Primary;
        var scale = screen?.Scaling ?? 1;
        var (width, height) = ((int)(menu.DesiredSize.Width * scale), (int)(menu.DesiredSize.Height * scale));
        var area = screen?.WorkingArea ?? new PixelRect(point.X - width, point.Y - height, width * 2, height * 2);
        window.Position = new PixelPoint(
            Math.Clamp(x - width / 2, area.X, Math.Max(area.X, area.Right - width)),
            Math.Clamp(y - height / 2, area.Y, Math.Max(area.Y, area.Bottom - height)));

        menu.ItemChosen += async (_, item) => await Choose(item);
        menu.EditRequested += (_, _) =>
        {
            window.Close();
            windows.ShowMain("toolbar");
        };
        menu.CancelRequested += (_, _) =>
        {
            foreach (var job in _running) job.Cancel();
        };
        menu.DismissRequested += (_, _) => window.Close();
        window.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) window.Close();
        };
        // A click elsewhere closes a menu that waits for a choice; a running job keeps it open.
        window.Deactivated += (_, _) =>
        {
            if (_running.Count == 0) window.Close();
        };
        window.Closed += (_, _) =>
        {
            if (ReferenceEquals(_window, window)) (_window, Menu) = (null, null);
        };
        window.Show();
        window.Activate();
        menu.PlayOpenAnimation();
    }

    /// <summary>Converts the files with the chosen recipe or group, showing the jobs' progress and then their outcome in the ring.</summary>
    internal async Task Choose(DonutItem item)
    {
        if (Menu is not { } menu || _running.Count > 0 || store.FindPreset(item.Id) is not { } preset) return;
        var running = _running = conversions.StartAll(_files, preset);
        void Show() => menu.ShowProgress(running.Average(job => job.Progress),
            running.FirstOrDefault(job => job.Job.State == JobState.Running)?.StatusText ?? running[0].StatusText);
        foreach (var job in running)
            job.PropertyChanged += (_, _) => Show();
        Show();
        await Task.WhenAll(running.Select(job => job.Job.Completion));
        var outcome = running.Any(job => job.Job.State == JobState.Cancelled) ? DonutProgressOutcome.Cancelled
            : running.Any(job => job.HasError || job.Job.State == JobState.Failed) ? DonutProgressOutcome.Failed
            : DonutProgressOutcome.Succeeded;
        menu.ShowOutcome(outcome, string.Join(Environment.NewLine,
            running.Select(job => job.HasError ? job.StatusText + Environment.NewLine + job.ErrorMessage : job.StatusText)));
    }

    /// <summary>
    /// The recipes and groups that take every file, from the active profile if it has any, else
    /// from the first profile that has any, else from the profile for all kinds; a recipe whose
    /// engine is missing shows, disabled.
    /// </summary>
    internal IReadOnlyList<DonutItem> ItemsFor(IReadOnlyList<string> files)
    {
        var formats = files.Select(FormatRegistry.Detect).ToList();
        DonutItem? Item(Preset preset)
        {
            if (preset.IsGroup)
            {
                var members = preset.SubPresetIds.Select(store.FindPreset).OfType<Preset>().Select(Item).ToList();
                return members.Count == 0 || members.Contains(null) ? null : new DonutItem
                {
                    Id = preset.Id,
                    Label = loc.DisplayName(preset),
                    Caption = loc.Format("quickmenu.group_caption", members.Count),
                    Children = members.OfType<DonutItem>().ToList()
                };
            }
            if (catalog.For(formats, preset) is not { } converter) return null;
            var available = catalog.StatusOf(converter).IsAvailable;
            return new DonutItem
            {
                Id = preset.Id,
                Label = loc.DisplayName(preset),
                Caption = FormatLabels.NameOf(loc, preset.TargetFormat),
                IsEnabled = available,
                DisabledReason = available ? null : loc["errors.engine_missing." + converter.Id]
            };
        }
        List<DonutItem> ItemsOf(Core.Profiles.ToolbarProfile profile) =>
            profile.PresetIds.Select(store.FindPreset).OfType<Preset>().Select(Item).OfType<DonutItem>().ToList();

        var made = store.Profiles.Where(profile => profile.Id == store.Settings.ActiveProfileId)
            .Concat(store.Profiles.Where(profile => !profile.IsFallback)).Select(ItemsOf).FirstOrDefault(items => items.Count > 0);
        return made ?? store.Profiles.Where(profile => profile.IsFallback).Select(ItemsOf).FirstOrDefault() ?? [];
    }
}
