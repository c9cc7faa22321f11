using System.Security.Cryptography.X509Certificates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using HexFile.Stubs;
using Microsoft.Extensions.Logging;
using Pelritor.App.Services;
using Pelritor.App.ViewModels.Pages;
using Pelritor.App.Views.Pages;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Core.Settings;

namespace Pelritor.App.Tests;

/// <summary>The about page's update check against the update stand-in, and the uninstall cleanup switch.</summary>
public class AboutTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test writes to a folder of its own.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("hexfile-about-").FullName;

    /// <summary>
    /// Records the addresses it is asked to open instead of launching a browser. Its other platform
    /// calls do nothing.
    /// </summary>
    private sealed class Browser : IPlatformServices
    {
        public List<Uri> Opened { get; } = [];
        public bool PrefersReducedMotion => false;
        public bool NeedsAccessibilityPermission => false;
        public void OpenUrl(Uri url) => Opened.Add(url);
        public void RevealInFileManager(string path) { }
        public void OpenAccessibilitySettings() { }
        public void SetContextMenu(bool enabled, string executable, string label) { }
        public void SetStartWithSystem(bool enabled, string executable) { }
    }

    /// <summary>
    /// Runs <paramref name="test"/> with the stand-in serving <paramref name="version"/>, its
    /// certificate trusted by this user and the program's setting pointing at it.
    /// </summary>
    private async Task Serving(string version, Func<UpdateServer, Task> test)
    {
        await using var server = await UpdateServer.StartAsync(_folder, version);
        using var certificate = X509CertificateLoader.LoadCertificateFromFile(server.CertificatePath);
        // The server's certificate goes into this user's root store so the program's HTTPS request
        // to the server succeeds. The finally block takes it out again.
        using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        roots.Open(OpenFlags.ReadWrite);
        roots.Add(certificate);
        var store = AppHost.Get<UserDataStore>();
        store.Settings.UpdateServer = server.Address;
        try
        {
            await test(server);
        }
        finally
        {
            // Both are undone even when the test fails, so later tests do not reach a server that
            // has stopped.
            store.Settings.UpdateServer = null;
            roots.Remove(certificate);
        }
    }

    /// <summary>
    /// Leaving out quit makes any attempt by the page to end the program fail the test.
    /// </summary>
    private static AboutPageViewModel Page(UpdateServer server, Browser browser, Action? quit = null) => new(
        AppHost.Get<UserDataStore>(), AppHost.Get<ILocalizer>(), browser, AppHost.Get<ILogger<AboutPageViewModel>>(),
        new UpdateTrust(UpdateServer.KeyId, server.PublicKeySpkiBase64, server.PublisherSpkiSha256),
        new WindowsUpdatePublisher(), quit ?? (() => Assert.Fail("The program quit.")));

    [AvaloniaFact]
    public void ASponsorLinkOpensItsAddressInTheBrowser()
    {
        var browser = new Browser();
        var window = new Window { Content = new AboutPage { DataContext = new AboutPageViewModel(AppHost.Get<UserDataStore>(),
            AppHost.Get<ILocalizer>(), browser, AppHost.Get<ILogger<AboutPageViewModel>>()) } };
        window.Show();

        var patreon = window.GetVisualDescendants().OfType<Button>().Single(button => button.DataContext is SponsorLink { Name: "Patreon" });
        // Headless input is given by point, so the click lands on the button's centre converted
        // into window coordinates.
        var centre = patreon.TranslatePoint(new Point(patreon.Bounds.Width / 2, patreon.Bounds.Height / 2), window)!.Value;
        window.MouseDown(centre, MouseButton.Left);
        window.MouseUp(centre, MouseButton.Left);

        Assert.Equal([new Uri(SponsorLinks.PatreonUrl)], browser.Opened);
        window.Close();
    }

    [AvaloniaFact]
    public async Task ANewerReleaseShowsItsLevelAndNotesAndItsDownloadEndsOnTheDownloadPageOffWindows()
    {
        Directory.CreateDirectory(Path.Combine(_folder, "notes"));
        // The notes file is named after the served version. The comment block in it supplies the
        // level and the English summary lines the page shows.
        File.WriteAllText(Path.Combine(_folder, "notes", "9.1.0.md"),
            "# 9.1.0\n<!-- update\nlevel: required\nen: Faster PDFs\nen: Fixes the drop dock\n-->");
        await Serving("9.1.0", async server =>
        {
            var browser = new Browser();
            var page = Page(server, browser);

            await page.CheckCommand.ExecuteAsync(null);
            Assert.True(page.HasUpdate, page.StatusMessage);
            Assert.Equal("Hex File 9.1.0 is available.", page.AvailableText);
            Assert.Equal("Required update", page.LevelText);
            Assert.Equal(["Faster PDFs", "Fixes the drop dock"], page.Summary);

            await page.DownloadCommand.ExecuteAsync(null);
            Assert.Equal(UpdateStep.ManualOnly, page.Step);
            // Size and hash passed: only the publisher check, which needs Windows, refused it.
            Assert.Contains("trusted Windows publisher signature", page.StatusMessage);
            Assert.Equal([new Uri(SignedUpdateManifest.DownloadPageUrl)], browser.Opened);
            // A refused download leaves nothing in the updates folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(UserDataStore.DataDirectory, "updates")));
        });
    }

    [AvaloniaFact]
    public async Task AnEqualReleaseIsNotOfferedAndATamperedManifestIsRefused()
    {
        // Serving the running version checks that an equal version is not offered as an update.
        await Serving(AboutPageViewModel.Version, async server =>
        {
            var page = Page(server, new Browser());

            await page.CheckCommand.ExecuteAsync(null);
            Assert.False(page.HasUpdate);
            Assert.Equal($"Hex File {AboutPageViewModel.Version} is the latest version.", page.StatusMessage);

            var manifest = Path.Combine(server.Site, "apps/hex-file/updates/windows-x64/stable.json");
            var text = File.ReadAllText(manifest);
            // The key text is 16 characters long, so adding 40 lands 24 characters into the base64
            // payload. Switching that character between A and B changes the signed bytes.
            var payload = text.IndexOf("payloadBase64\":\"", StringComparison.Ordinal) + 40;
            File.WriteAllText(manifest, text[..payload] + (text[payload] == 'A' ? 'B' : 'A') + text[(payload + 1)..]);
            await page.CheckCommand.ExecuteAsync(null);
            Assert.False(page.HasUpdate);
            Assert.Equal("The update check failed: Update manifest signature is invalid.", page.StatusMessage);
        });
    }

    [Fact]
    public void TheCleanupSwitchRemovesTheAutostartEntryAndTheDownloadsButKeepsThemWhenAStepFails()
    {
        // These values are process-wide, so they are saved here and put back in finally for the
        // other tests.
        var (overridden, configHome, dataHome) = (UserDataStore.OverrideDirectory,
            Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), Environment.GetEnvironmentVariable("XDG_DATA_HOME"));
        var config = Directory.CreateDirectory(Path.Combine(_folder, "config")).FullName;
        // The XDG variables send config and data into this test's folder, so the cleanup only
        // touches files made here.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_folder, "data"));
        // Only the user's own data folder owns the machine's entries.
        UserDataStore.OverrideDirectory = null;
        try
        {
            var autostart = Path.Combine(config, "autostart", "hexfile.desktop");
            var engine = Path.Combine(config, "HexFile", "engines", "ffmpeg", "ffmpeg");
            void Write(string path, string text)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllText(path, text);
            }
            Write(autostart, "[Desktop Entry]");
            Write(engine, "#!/bin/sh");

            Assert.Equal(0, Program.Main([Program.UninstallCleanupSwitch]));
            Assert.False(File.Exists(autostart));
            Assert.False(Directory.Exists(Path.Combine(config, "HexFile", "engines")));

            Write(engine, "#!/bin/sh");
            // An unclosed actions file makes one cleanup step fail. The exit code is then 1 and
            // the engines folder stays.
            Write(Path.Combine(config, "Thunar", "uca.xml"), "<actions><action>");
            Assert.Equal(1, Program.Main([Program.UninstallCleanupSwitch]));
            Assert.True(File.Exists(engine));
        }
        finally
        {
            UserDataStore.OverrideDirectory = overridden;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }
    }
}
