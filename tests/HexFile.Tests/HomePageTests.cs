/*
 * Drives the home page view model as AppHost hands it out: selecting files, converting them with a
 * chosen recipe, reading recent-history entries and retrying what a job left. A job finishes off
 * the UI thread and reaches the history through dispatched work, so the tests run ConvertCommand
 * and then poll RecentHistory while pumping the dispatcher. Further view models from AppHost show
 * that history, retry state and clearing are seen by other views too. One test holds the
 * single-instance claim across a failed restart.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Pelritor.App.Services;
using Pelritor.App.ViewModels;
using Pelritor.App.ViewModels.Pages;
using Pelritor.App.Views.Pages;
using Pelritor.Core.Settings;
using Pelritor.Persistence;
using PdfSharp.Pdf.IO;

namespace Pelritor.App.Tests;

/// <summary>The home page's view model as the main window makes it.</summary>
public class HomePageTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh folder and file names
    /// can repeat between tests.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("hexfile-home-").FullName;

    private string Picture(string name) => TestFiles.Picture(_folder, name);

    /// <summary>Converts the selection and waits until its job heads the recent list.</summary>
    private static async Task<HistoryItemViewModel> Convert(HomePageViewModel vm, string recipe = "to-png")
    {
        vm.SelectedRecipe = vm.Recipes.Single(item => item.Preset.Id == recipe);
        await vm.ConvertCommand.ExecuteAsync(null);
        // ActiveJob is the job the command just started, and its id is what the history entry must
        // carry.
        return await Entry(vm, vm.ActiveJob!.Job.Id);
    }

    private static async Task<HistoryItemViewModel> Entry(HomePageViewModel vm, string jobId)
    {
        // Polls at most 300 times at 20 ms, about six seconds, running queued UI work each round.
        // If the job never heads the list, First below throws and the test fails.
        for (var wait = 0; wait < 300 && vm.RecentHistory.FirstOrDefault()?.Id != jobId; wait++)
        {
            await Task.Delay(20);
            Dispatcher.UIThread.RunJobs();
        }
        return vm.RecentHistory.First(item => item.Id == jobId);
    }

    [AvaloniaFact]
    public async Task PicturesConvertIntoTheChosenFolderAndUnknownFormatsAreNamed()
    {
        var vm = AppHost.Get<HomePageViewModel>();
        var destination = Path.Combine(_folder, "out");
        File.WriteAllText(Path.Combine(_folder, "notes.xyz"), "?");

        // Only the two pictures are kept. notes.xyz has no known format, so it is left out of the
        // selection and named in the status message instead.
        vm.AddSelectedFiles([Picture("a.png"), Picture("b.png"), Path.Combine(_folder, "notes.xyz")]);
        Assert.Equal(["a.png", "b.png"], vm.SelectedFiles.Select(file => file.Name));
        Assert.True(vm.HasFormatRequest);
        Assert.Contains(".xyz", vm.StatusMessage);
        vm.SetDestination(destination);
        var entry = await Convert(vm);

        Assert.True(File.Exists(Path.Combine(destination, "a.png")) && File.Exists(Path.Combine(destination, "b.png")));
        Assert.Equal(destination, entry.DestinationPath);
        Assert.False(entry.HasFailures);
        Assert.Equal(vm.ActiveJob!.StatusText, vm.StatusMessage);
    }

    [AvaloniaFact]
    public async Task AFailedFileIsListedAndRetriedAndTheHistoryLastsUntilCleared()
    {
        var vm = AppHost.Get<HomePageViewModel>();
        var broken = Path.Combine(_folder, "broken.png");
        File.WriteAllText(broken, "not a picture");
        vm.AddSelectedFiles([broken, Picture("fine.png")]);
        vm.SetDestination(Path.Combine(_folder, "out"));

        var entry = await Convert(vm);
        Assert.Equal([new FailureItem("broken.png", "The picture cannot be read.")], entry.Failures);
        File.Delete(broken);
        entry.RetryCommand.Execute(null);
        // With the failed source deleted, Retry starts nothing and explains why in the summary.
        Assert.Equal("The files left to convert no longer exist.", entry.FailureSummary);
        // A refused Retry is not recorded, so the entry read again offers it.
        entry = AppHost.Get<HomePageViewModel>().RecentHistory.Single(item => item.Id == entry.Id);
        Picture("broken.png");
        entry.RetryCommand.Execute(null);
        Assert.False(entry.CanRetry);
        // Retry starts a new job, so the wait ends once the history grows by one entry, again
        // bounded at about six seconds.
        var retried = vm.RecentHistory.Count;
        for (var wait = 0; wait < 300 && vm.RecentHistory.Count == retried; wait++)
        {
            await Task.Delay(20);
            Dispatcher.UIThread.RunJobs();
        }
        Assert.False(vm.RecentHistory[0].HasFailures);
        Assert.True(File.Exists(Path.Combine(_folder, "out", "broken.png")));

        var reopened = AppHost.Get<HomePageViewModel>();
        Assert.Equal(vm.RecentHistory.Select(item => item.Id), reopened.RecentHistory.Select(item => item.Id));
        reopened.ClearHistoryCommand.Execute(null);
        Assert.True(reopened.HasNoHistory);
        Assert.Empty(AppHost.Get<HomePageViewModel>().RecentHistory);
        // Clearing empties the recent history only; the journal still holds the job.
        Assert.Contains(AppHost.Get<IJobJournal>().ReadRecent(500), job => job.Id == entry.Id);
    }

    [AvaloniaFact]
    public async Task ACancelledConversionShowsTheFilesLeftAndItsRetryConvertsThem()
    {
        var vm = AppHost.Get<HomePageViewModel>();
        var destination = Path.Combine(_folder, "out");
        vm.AddSelectedFiles(Enumerable.Range(1, 6).Select(number => Picture($"p{number}.png")).ToList());
        vm.SetDestination(destination);
        vm.SelectedRecipe = vm.Recipes.Single(recipe => recipe.Preset.Id == "to-png");
        // The command is started but not awaited, so Cancel reaches the job while it runs;
        // awaiting afterwards lets the cancelled job settle.
        var converting = vm.ConvertCommand.ExecuteAsync(null);
        vm.CancelCommand.Execute(null);
        await converting;

        var entry = await Entry(vm, vm.ActiveJob!.Job.Id);
        Assert.True(entry.HasFailures && entry.CanRetry);
        Assert.StartsWith("Cancelled · 6 file(s):", entry.FailureSummary);
        // A second view model's entry for the same job, used to check that a Retry started
        // elsewhere turns its Retry off too.
        var shownElsewhere = AppHost.Get<HomePageViewModel>().RecentHistory.Single(item => item.Id == entry.Id);
        entry.RetryCommand.Execute(null);
        // ReadRecent(1) returns the newest journal job, which is the one Retry just started. The
        // wait is for that job to head the history.
        await Entry(vm, AppHost.Get<IJobJournal>().ReadRecent(1)[0].Id);
        Assert.False(shownElsewhere.CanRetry);
        Assert.False(vm.RecentHistory[0].HasFailures);
        Assert.Equal(6, Directory.GetFiles(destination).Length);

        // Read again, as after a restart, the retried job offers no Retry on either page.
        Assert.False(AppHost.Get<HomePageViewModel>().RecentHistory.Single(item => item.Id == entry.Id).CanRetry);
        // A new JobsPage builds its own view model, and InitialLoad finishes its read of the
        // journal before the check.
        var jobs = (JobsPageViewModel)new JobsPage().DataContext!;
        await jobs.InitialLoad;
        Assert.False(jobs.Jobs.Single(item => item.Job.Id == entry.Id).CanRecover);
    }

    [AvaloniaFact]
    public void AFailedRestartWithoutAdministratorRightsKeepsTheProgramAndItsClaim()
    {
        var vm = AppHost.Get<HomePageViewModel>();
        Program.ReacquireInstance();
        try
        {
            // Off Windows there is no shell to relaunch through, so the relaunch fails.
            vm.RestartWithoutElevationCommand.Execute(null);
            Assert.True(vm.ElevatedRestartFailed);
            // Opening the lock file fails even with shared read and write access while the claim
            // is held, which shows the failed restart kept the claim.
            Assert.Throws<IOException>(() => File.Open(Path.Combine(UserDataStore.DataDirectory, "instance.lock"),
                FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite));
        }
        finally
        {
            Program.ReleaseInstance();
        }
    }

    [AvaloniaFact]
    public async Task AMergeNamesOnlyTheUnreadablePictureAndItsRetryMergesThemAll()
    {
        var vm = AppHost.Get<HomePageViewModel>();
        var broken = Path.Combine(_folder, "x2.png");
        File.WriteAllText(broken, "not a picture");
        // No destination is set here, and the merged PDF is checked for beside the pictures in the
        // test folder.
        vm.AddSelectedFiles([Picture("x1.png"), broken]);

        var entry = await Convert(vm, "to-pdf-merged");
        Assert.Equal([new FailureItem("x2.png", "The picture cannot be read.")], entry.Failures);
        Assert.Equal("x2.png: The picture cannot be read.", vm.ActiveJob!.ErrorMessage);
        File.Delete(broken);
        Picture("x2.png");
        // With a picture of the merge gone, its Retry is refused rather than merging the rest.
        File.Move(Path.Combine(_folder, "x1.png"), Path.Combine(_folder, "x1.bak"));
        entry.RetryCommand.Execute(null);
        Assert.StartsWith("This job puts all its files into one output", entry.FailureSummary);
        File.Move(Path.Combine(_folder, "x1.bak"), Path.Combine(_folder, "x1.png"));
        entry = AppHost.Get<HomePageViewModel>().RecentHistory.Single(item => item.Id == entry.Id);
        entry.RetryCommand.Execute(null);
        // Polls up to 300 times at 20 ms for the merged output to appear.
        for (var wait = 0; wait < 300 && !File.Exists(Path.Combine(_folder, "x1.pdf")); wait++)
            await Task.Delay(20);
        using var pdf = PdfReader.Open(Path.Combine(_folder, "x1.pdf"), PdfDocumentOpenMode.Import);
        // One page for each of the two pictures shows the retry merged them all, not only the one
        // that failed.
        Assert.Equal(2, pdf.PageCount);
    }
}
