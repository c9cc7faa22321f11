using Pelritor.Core.Platform;
using Pelritor.Core.Settings;
using Pelritor.Engines.Infrastructure;
using Pelritor.Platform.Linux;
using Pelritor.Platform.MacOS;
using Pelritor.Platform.Windows;

namespace Pelritor.App.Services;

/// <summary>Removes the machine state Pelritor changed after the install: the
/// context-menu entry, the autostart entry, the Thunar shortcut, the Explorer
/// menu registration and the tool downloads.
///
/// <para>Each removal runs as its own step; a failing step is written to the
/// error output and marks the run as failed, without stopping the others.</para></summary>
internal static class UninstallCleanup
{
    /// <summary>Runs the removals. Returns whether every removal succeeded.</summary>
    public static bool Run()
    {
        IPlatformServices platform =
            OperatingSystem.IsWindows() ? new WindowsPlatformServices() :
            OperatingSystem.IsMacOS() ? new MacOSPlatformServices() :
            OperatingSystem.IsLinux() ? new LinuxPlatformServices() :
            new NullPlatformServices();
        var succeeded = true;
        // Records a failure and keeps going; only the message reaches the error output.
        void Step(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (e is not OutOfMemoryException)
            {
                succeeded = false;
                Console.Error.WriteLine(e.Message);
            }
        }

        // Machine-wide entries are only removed when the default user data
        // directory is in use.
        var ownsMachineState = UserDataStore.OverrideDirectory is null;

        if (ownsMachineState)
        {
            Step(() => platform.SetContextMenu(false, "", ""));
            Step(() => platform.SetStartWithSystem(false, ""));
        }

        if (ownsMachineState && OperatingSystem.IsLinux())
        {
            var linux = platform as LinuxPlatformServices;
            if (linux is not null)
                Step(() => linux.SetThunarShortcut(null));
        }

        // The wait is bounded so that a removal that never completes fails
        // this step instead of blocking the process.
        if (ownsMachineState && OperatingSystem.IsWindows() && ExplorerMenuRegistration.IsSupportedOs)
            Step(() =>
            {
                var task = ExplorerMenuRegistration.RemoveAsync();
                // A faulted task throws here as an AggregateException, which Step catches; on
                // timeout the task is left running.
                if (!task.Wait(TimeSpan.FromSeconds(40)))
                    throw new TimeoutException("Timed out removing the Explorer menu.");
                if (!task.Result.Succeeded)
                    throw new IOException(task.Result.Error ?? "Could not remove the Explorer menu.");
            });

        // Downloads are kept whenever an earlier removal failed.
        if (succeeded)
        {
            Step(() =>
            {
                var downloads = EngineEnvironment.DownloadRoot;
                if (Directory.Exists(downloads))
                    Directory.Delete(downloads, true);
            });
        }

        // False if any step failed, including the download deletion.
        return succeeded;
    }
}
