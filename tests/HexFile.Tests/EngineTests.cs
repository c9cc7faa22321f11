/*
 * Tests the engine download service against a PackageServer that serves ffmpeg and pandoc packages
 * on a free loopback port, started once and shared by all tests. WithServer points the settings at
 * that server and waits for its index. Its finally block uninstalls every package and clears the
 * setting, so each test starts with an empty download root. The tests follow install statuses, a
 * hash failure, cancelling while downloading or unpacking, the setup window and a user's own copy
 * of a tool. The page's engine order and LibreOffice switch are checked for their effect on the
 * chosen converter, and a final test covers MemoryTrimmer.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Logging.Abstractions;
using Pelritor.App.Services;
using Pelritor.App.ViewModels;
using Pelritor.App.ViewModels.Pages;
using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Localization;
using Pelritor.Core.Settings;
using Pelritor.Engines.Infrastructure;
using Pelritor.Stubs;

namespace Pelritor.App.Tests;

/// <summary>The engines page's tools, installed from the package server stand-in started here, and its choices.</summary>
public class EngineTests
{
    /// <summary>
    /// Lazy starts the server only when the first test needs it, then reuses it.
    /// </summary>
    private static readonly Lazy<PackageServer> Server = new(() =>
    {
        // Binding port 0 lets the system pick a free port; the listener is stopped so the server
        // can take that number.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var free = ((IPEndPoint)port.LocalEndpoint).Port;
        port.Stop();
        return PackageServer.Start(free, Directory.CreateTempSubdirectory("hexfile-packages-").FullName, ["ffmpeg", "pandoc"]);
    });

    private static UserDataStore Store => AppHost.Get<UserDataStore>();

    private static EngineDownloadService Downloads => AppHost.Get<EngineDownloadService>();

    private static EnginePackageState Package(string id) => Downloads.Packages.Single(package => package.Package.Id == id);

    private static IEnumerable<string> Downloaded() =>
        Directory.Exists(EngineEnvironment.DownloadRoot) ? Directory.EnumerateFileSystemEntries(EngineEnvironment.DownloadRoot) : [];

    /// <summary>Points the program's setting at the stand-in for the test, then removes every package and the setting.</summary>
    private static async Task WithServer(Func<Task> test)
    {
        Store.Settings.EnginePackageServer = Server.Value.Address;
        // RefreshStatus followed by waiting for IndexLoaded makes Packages reflect the server
        // before the test runs.
        Downloads.RefreshStatus();
        await Downloads.IndexLoaded;
        try
        {
            await test();
        }
        finally
        {
            foreach (var package in Downloads.Packages)
                Downloads.Uninstall(package);
            Store.Settings.EnginePackageServer = null;
            Downloads.RefreshStatus();
            await Downloads.IndexLoaded;
        }
    }

    [AvaloniaFact]
    public Task AToolInstallsFromThePackageServerAndIsRemoved() => WithServer(async () =>
    {
        var ffmpeg = Package("ffmpeg");
        var catalog = AppHost.Get<ConverterCatalog>();
        var converter = catalog.Ordered.Single(converter => converter.Id == "ffmpeg");
        var folder = Path.Combine(EngineEnvironment.DownloadRoot, "ffmpeg");
        var seen = new List<EnginePackageStatus>();
        ffmpeg.PropertyChanged += (_, _) =>
        {
            // Records a status only when it differs from the last one, so repeated notifications
            // during progress add nothing.
            if (seen.Count == 0 || seen[^1] != ffmpeg.Status) seen.Add(ffmpeg.Status);
        };

        await Downloads.InstallAsync(ffmpeg);

        Assert.Equal([EnginePackageStatus.Queued, EnginePackageStatus.Downloading, EnginePackageStatus.Unpacking,
            EnginePackageStatus.Installed], seen);
        Assert.Equal(100, ffmpeg.Progress);
        Assert.Equal([folder], Downloaded());
        // After installing, the converter resolves ffmpeg inside the download folder.
        Assert.Equal(Path.Combine(folder, "ffmpeg"), catalog.StatusOf(converter).ProgramPath);

        Assert.True(Downloads.Uninstall(ffmpeg));
        Assert.Equal(EnginePackageStatus.NotInstalled, ffmpeg.Status);
        Assert.Empty(Downloaded());
        // ProgramPath may be null once the download is gone, hence ?? "".
        Assert.DoesNotContain(EngineEnvironment.DownloadRoot, catalog.StatusOf(converter).ProgramPath ?? "");
    });

    [AvaloniaFact]
    public Task AWrongHashFailsTheToolAndStopsTheRecommendedBatch() => WithServer(async () =>
    {
        var zip = Path.Combine(Server.Value.Folder, $"ffmpeg-{EngineDownloads.Platform}.zip");
        var served = File.ReadAllBytes(zip);
        // XOR with 0xFF flips every bit of the last byte, so the SHA-256 check fails; the finally
        // block restores the original bytes.
        File.WriteAllBytes(zip, [.. served[..^1], (byte)(served[^1] ^ 0xFF)]);
        using var page = AppHost.Get<EnginesPageViewModel>();
        try
        {
            Assert.Equal("Video & sound · Documents", page.RecommendedNames);

            await page.InstallRecommendedCommand.ExecuteAsync(null);

            Assert.Equal(EnginePackageStatus.Failed, Package("ffmpeg").Status);
            Assert.Contains("SHA-256", Package("ffmpeg").Error);
            Assert.NotNull(page.BatchError);
            // The batch stops at ffmpeg's failure, so pandoc is never installed.
            Assert.Equal(EnginePackageStatus.NotInstalled, Package("pandoc").Status);
            Assert.Empty(Downloaded());
        }
        finally
        {
            File.WriteAllBytes(zip, served);
        }
    });

    [AvaloniaFact]
    public Task CancellingAnInstallLeavesNothingBehind() => WithServer(async () =>
    {
        var ffmpeg = Package("ffmpeg");
        void CancelMidway(object? sender, PropertyChangedEventArgs e)
        {
            // Cancels at the first progress report above zero, while the download is under way.
            if (ffmpeg.Progress > 0) Downloads.Cancel(ffmpeg);
        }
        ffmpeg.PropertyChanged += CancelMidway;
        try
        {
            await Downloads.InstallAsync(ffmpeg);
        }
        finally
        {
            // Removing the handler keeps it from cancelling later installs of the shared package.
            ffmpeg.PropertyChanged -= CancelMidway;
        }

        Assert.Equal(EnginePackageStatus.NotInstalled, ffmpeg.Status);
        // A cancel leaves no error, unlike the hash failure.
        Assert.Null(ffmpeg.Error);
        Assert.Empty(Downloaded());
    });

    [AvaloniaFact]
    public Task CancellingWhileUnpackingLeavesTheToolNotInstalled() => WithServer(async () =>
    {
        // Pandoc is one large program, so unpacking it takes long enough to cancel it midway.
        var pandoc = Package("pandoc");
        // The folder that appears inside the staging area once unpacking has begun.
        var unpacked = Path.Combine(EngineEnvironment.DownloadRoot, "pandoc.staging", "pandoc");
        void CancelWhileUnpacking(object? sender, PropertyChangedEventArgs e)
        {
            if (pandoc.Status == EnginePackageStatus.Unpacking)
                _ = Task.Run(async () =>
                {
                    while (pandoc.IsBusy && !Directory.Exists(unpacked)) await Task.Delay(1);
                    Downloads.Cancel(pandoc);
                });
        }
        pandoc.PropertyChanged += CancelWhileUnpacking;
        try
        {
            await Downloads.InstallAsync(pandoc);
        }
        finally
        {
            pandoc.PropertyChanged -= CancelWhileUnpacking;
        }

        Assert.Equal(EnginePackageStatus.NotInstalled, pandoc.Status);
        Assert.Empty(Downloaded());
    });

    [AvaloniaFact]
    public Task TheSetupWindowOffersTheRecommendedToolsAndInstallsTheChosenOne() => WithServer(async () =>
    {
        using var setup = new EngineSetupViewModel(Downloads, AppHost.Get<ILocalizer>());
        Assert.True(setup.CanInstallRecommended);
        Assert.StartsWith("Recommended: FFmpeg · Pandoc.", setup.RecommendedDownloadSummary);

        setup.ChoicesExpanded = true;
        // Disabling pandoc leaves ffmpeg as the only selection.
        Package("pandoc").IsEnabled = false;
        Assert.StartsWith("1 selected", setup.SelectionText);
        await setup.InstallSelectedCommand.ExecuteAsync(null);

        Assert.Equal(EnginePackageStatus.Installed, Package("ffmpeg").Status);
        Assert.Equal(EnginePackageStatus.NotInstalled, Package("pandoc").Status);
        Assert.Equal([Path.Combine(EngineEnvironment.DownloadRoot, "ffmpeg")], Downloaded());
        Assert.Equal("Done", setup.SecondaryActionText);
    });

    [AvaloniaFact]
    [UnsupportedOSPlatform("windows")]
    public async Task AnOwnCopyIsWhatTheConverterRunsAndIsNeverRemoved()
    {
        var own = Directory.CreateTempSubdirectory("hexfile-own-").FullName;
        var program = Path.Combine(own, "pandoc");
        // The wrapper leaves a "ran" marker and then runs pandoc from PATH, which shows that the
        // converter used this copy.
        File.WriteAllText(program, $"#!/bin/sh\ntouch \"{own}/ran\"\nexec pandoc \"$@\"\n");
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var source = Path.Combine(own, "note.md");
        File.WriteAllText(source, "# Note");
        using var page = AppHost.Get<EnginesPageViewModel>();
        var pandoc = Package("pandoc");

        // A folder without the program is rejected.
        Assert.False(page.UseOwnCopy(pandoc, Path.Combine(own, "missing")));
        Assert.True(page.UseOwnCopy(pandoc, own));
        try
        {
            var view = AppHost.Get<ConversionService>().Start([source], Store.FindPreset("to-docx")!, own);
            await view.Job.Completion.WaitAsync(TimeSpan.FromMinutes(1));

            Assert.Equal(JobState.Completed, view.Job.State);
            Assert.True(File.Exists(Path.Combine(own, "ran")));
            Assert.Equal(EnginePackageStatus.OwnCopy, pandoc.Status);
            Assert.True(Downloads.Uninstall(pandoc));
            // Uninstall reports success but keeps the user's own file.
            Assert.True(File.Exists(program));
        }
        finally
        {
            page.StopUsingOwnCopy(pandoc);
        }
        Assert.Equal(EnginePackageStatus.NotInstalled, pandoc.Status);
    }

    [AvaloniaFact]
    public void MovingAnEngineAndTheLibreOfficeSwitchChangeTheRoute()
    {
        using var page = AppHost.Get<EnginesPageViewModel>();
        var catalog = AppHost.Get<ConverterCatalog>();
        FileFormat?[] document = [FormatRegistry.DetectFile("report.odt")];
        var toWord = Store.FindPreset("to-docx")!;
        try
        {
            Assert.Equal("pandoc", catalog.For(document, toWord)?.Id);

            page.MoveUpCommand.Execute(page.Engines.Single(engine => engine.Converter.Id == "libreoffice"));

            // A new UserDataStore reads the saved settings, showing that the move was persisted.
            Assert.Equal(page.Engines.Select(engine => engine.Converter.Id), new UserDataStore().Settings.EnginePriority);
            Assert.Equal("libreoffice", catalog.For(document, toWord)?.Id);

            page.LibreOfficeForDocuments = false;

            Assert.False(new UserDataStore().Settings.LibreOfficeForDocuments);
            Assert.Equal("pandoc", catalog.For(document, toWord)?.Id);
        }
        finally
        {
            page.LibreOfficeForDocuments = true;
            // Resets the priority in the shared store and saves it, so later tests and new stores
            // see the default order.
            Store.Settings.EnginePriority = [];
            Store.SaveSettings();
        }
    }

    [Fact]
    public async Task TheMemoryTrimmerWaitsWhileTheQueueIsBusy()
    {
        var busy = true;
        // The trimmer checks the busy flag and runs the trim action, with a 20 ms interval.
        using var trimmer = new MemoryTrimmer(() => busy, () => MemoryTrimmer.Trim(NullLogger.Instance), TimeSpan.FromMilliseconds(20));

        trimmer.Request();
        await Task.Delay(200, TestContext.Current.CancellationToken);
        // While busy stays true, the request has not caused a trim after 200 ms.
        Assert.Equal(0, trimmer.Trims);

        busy = false;
        // Waits at most 100 × 20 ms = 2 s for the trim that follows once the queue is idle.
        for (var wait = 0; wait < 100 && trimmer.Trims == 0; wait++)
            await Task.Delay(20, TestContext.Current.CancellationToken);
        Assert.Equal(1, trimmer.Trims);
    }
}
