/*
 * Checks the jobs page against the shared journal and conversion service. Real conversions and
 * hand-made journal records are listed with their state, summary, error and recovery action, and
 * Recover either restarts a job or refuses it with a note. Stored writes records shaped as the
 * queue leaves them, so states such as interrupted or a partly done merge can be set up without
 * running a conversion. Page reads the journal into a fresh view model, and two pages show how a
 * stale one learns of a recovery.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Pelritor.App.Services;
using Pelritor.App.ViewModels.Pages;
using Pelritor.App.Views;
using Pelritor.App.Views.Pages;
using Pelritor.Core.Conversion;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;
using Pelritor.Persistence;

namespace Pelritor.App.Tests;

/// <summary>The jobs page over the program's journal and conversions.</summary>
public class JobsPageTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory("hexfile-jobs-").FullName;

    private static Preset BuiltIn(string id) => AppHost.Get<UserDataStore>().FindPreset(id)!.Clone();

    private static async Task<JobsPageViewModel> Page()
    {
        var page = new JobsPageViewModel(AppHost.Get<IJobJournal>(), AppHost.Get<ConversionService>(),
            AppHost.Get<ILocalizer>(), AppHost.Get<IPlatformServices>());
        await page.InitialLoad;
        return page;
    }

    private string Picture(string name) => TestFiles.Picture(_folder, name);

    /// <summary>A job in the journal as the queue leaves it: the first sources done, the rest failed.</summary>
    private static StoredJob Stored(string state, Preset preset, string[] sources, int done = 0)
    {
        // Example: sources [a, b] with done 1 give a done and b failed with the conversion error
        // key, and PendingSources [b]. An interrupted job gets no file records at all.
        var job = new StoredJob
        {
            Id = Guid.NewGuid().ToString("N"), PresetName = preset.TargetFormat, Preset = preset, State = state,
            UpdatedAt = DateTimeOffset.Now, SourceFiles = sources, PendingSources = sources[done..],
            Files = state == "interrupted" ? [] : sources.Select((source, index) => index < done
                ? new StoredJobFile(source, "done")
                : new StoredJobFile(source, "failed", ErrorKey: "errors.conversion_failed")).ToList()
        };
        AppHost.Get<IJobJournal>().Save(job);
        return job;
    }

    [AvaloniaFact]
    public async Task TheJobsPageListsRecentJobsWithTheirStatesAndSummaries()
    {
        var service = AppHost.Get<ConversionService>();
        var done = service.Start([Picture("fine.png")], BuiltIn("to-png"), Path.Combine(_folder, "out"));
        var unknown = Path.Combine(_folder, "bad.xyz");
        File.WriteAllText(unknown, "?");
        var failed = service.Start([Picture("good.png"), unknown], BuiltIn("to-png"), Path.Combine(_folder, "out"));
        // Both jobs run off the test thread. The wait is bounded at one minute, so a stuck job
        // fails the test rather than hanging it.
        await Task.WhenAll(done.Job.Completion, failed.Job.Completion).WaitAsync(TimeSpan.FromMinutes(1));

        var window = new MainWindow();
        window.Show();
        window.Navigate("jobs");
        // The page is reached through the window's visual tree, so the check covers the view model
        // that navigation really builds.
        var page = (JobsPageViewModel)window.GetVisualDescendants().OfType<JobsPage>().Single().DataContext!;
        await page.InitialLoad;
        Dispatcher.UIThread.RunJobs();

        var first = page.Jobs.Single(item => item.Job.Id == done.Job.Id);
        var second = page.Jobs.Single(item => item.Job.Id == failed.Job.Id);
        Assert.Equal(("Completed", "1 file(s): 1 done, 0 left", false), (first.Status, first.Summary, first.ShowsRecoveryAction));
        Assert.Equal(Path.Combine(_folder, "out"), first.OutputFolder);
        // The unknown .xyz file is the one left while good.png is converted, and the preview lists
        // both sources in order.
        Assert.Equal(("Failed", "2 file(s): 1 done, 1 left", "good.png, bad.xyz"),
            (second.Status, second.Summary, second.SourcePreview));
        Assert.Equal("bad.xyz: This file cannot be converted to that format.", second.Error);
        Assert.Equal(("Retry", true), (second.RecoveryLabel, second.RecoverCommand.CanExecute(null)));
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), block => block.Text == second.Error);
        window.Close();
    }

    [AvaloniaFact]
    public async Task AnInterruptedJobIsRecoveredOnceAndShowsItWasStartedAgain()
    {
        var preset = BuiltIn("to-png");
        preset.Output.Folder = Path.Combine(_folder, "recovered");
        preset.Output.Conflict = ConflictPolicy.Ask;
        var stored = Stored("interrupted", preset, [Picture("cut.png")]);
        var page = await Page();
        // A second page is read before the recovery, so it still holds the job as recoverable when
        // its Recover is clicked below.
        var stale = await Page();
        var item = page.Jobs.Single(job => job.Job.Id == stored.Id);
        Assert.Equal(("Interrupted", "Recover"), (item.Status, item.RecoveryLabel));
        var finished = new TaskCompletionSource<ConversionJob>();
        void Finished(object? sender, ConversionJob job) => finished.TrySetResult(job);
        // The completion source catches the first job the queue finishes, which is the recovery.
        // The handler is removed once it fires, so later tests are not affected.
        AppHost.Get<JobQueue>().JobFinished += Finished;

        item.RecoverCommand.Execute(null);
        var recovery = await finished.Task.WaitAsync(TimeSpan.FromMinutes(1));
        AppHost.Get<JobQueue>().JobFinished -= Finished;
        // Clicking Recover on the stale page must not start a second job: the journal below holds
        // exactly one other job with cut.png as a source.
        stale.Jobs.Single(job => job.Job.Id == stored.Id).RecoverCommand.Execute(null);

        Assert.Equal(JobState.Completed, recovery.State);
        Assert.True(File.Exists(Path.Combine(_folder, "recovered", "cut.png")));
        Assert.Equal(("Started again", false), (item.Status, item.RecoverCommand.CanExecute(null)));
        var journal = AppHost.Get<IJobJournal>().ReadRecent(200);
        Assert.Equal(recovery.Id, journal.Single(job => job.Id == stored.Id).RecoveryJobId);
        Assert.Single(journal, job => job.Id != stored.Id && job.SourceFiles.Contains(Path.Combine(_folder, "cut.png")));
        Assert.Equal("Started again", stale.Jobs.Single(job => job.Job.Id == stored.Id).Status);
    }

    [AvaloniaFact]
    public async Task APartialMergedJobIsRefusedWithItsHint()
    {
        var hint = AppHost.Get<ILocalizer>()["jobs.aggregate_recovery_hint"];
        var partial = Stored("failed", BuiltIn("to-pdf-merged"), [Picture("a.png"), Picture("b.png")], done: 1);
        var whole = Stored("interrupted", BuiltIn("to-pdf-merged"), [Picture("c.png"), Picture("d.png")]);
        // A merge switch left on a recipe that no longer makes a PDF merges nothing.
        var jpg = BuiltIn("to-jpg");
        // A JPG recipe with the merge switch set. It has done: 1 like the merged job, yet it stays
        // recoverable.
        jpg.Pdf.MergeIntoSingle = true;
        var separate = Stored("failed", jpg, [Picture("e.png"), Picture("f.png")], done: 1);
        var page = await Page();
        var item = page.Jobs.Single(job => job.Job.Id == partial.Id);

        // The merged job with one of its two files done cannot be recovered: the action is shown,
        // but disabled and explained by the hint.
        Assert.Equal((true, false, hint), (item.ShowsRecoveryAction, item.RecoverCommand.CanExecute(null), item.RecoveryNote));
        Assert.True(page.Jobs.Single(job => job.Job.Id == separate.Id).CanRecover);

        // A source removed after the list was read is found at the click.
        File.Delete(Path.Combine(_folder, "d.png"));
        var gone = page.Jobs.Single(job => job.Job.Id == whole.Id);
        gone.RecoverCommand.Execute(null);
        // The whole merge was recoverable when listed. With d.png gone, the click sets the page
        // error to the same hint and sends nothing.
        Assert.Equal((hint, false), (page.ErrorMessage, gone.RecoverySent));
        Assert.Null(AppHost.Get<IJobJournal>().ReadRecent(200).Single(job => job.Id == whole.Id).RecoveryJobId);
    }

    [AvaloniaFact]
    public async Task AJobWhoseSourcesAreGoneReportsNoSources()
    {
        var noSources = AppHost.Get<ILocalizer>()["jobs.no_sources"];
        var missing = Stored("failed", BuiltIn("to-png"), [Path.Combine(_folder, "never.png")]);
        var later = Stored("cancelled", BuiltIn("to-png"), [Picture("soon-gone.png")]);
        var page = await Page();
        var item = page.Jobs.Single(job => job.Job.Id == missing.Id);
        // A source already missing when the page loads hides the recovery action and shows the
        // no-sources note.
        Assert.Equal((false, noSources), (item.ShowsRecoveryAction, item.RecoveryNote));

        // This source still existed at load, so the job was listed as recoverable; the click finds
        // it gone.
        File.Delete(Path.Combine(_folder, "soon-gone.png"));
        var gone = page.Jobs.Single(job => job.Job.Id == later.Id);
        gone.RecoverCommand.Execute(null);
        Assert.Equal((noSources, false), (page.ErrorMessage, gone.RecoverySent));
    }
}
