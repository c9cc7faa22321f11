using System.Diagnostics;
using System.IO.Pipes;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Avalonia;
using Avalonia.Threading;
using Microsoft.Extensions.Logging;
using Pelritor.App.Services;
using Pelritor.Core.Platform;
using Pelritor.Core.Settings;

namespace Pelritor.App;

internal static class Program
{
    private static readonly Lock InstanceLock = new();
    private static FileStream? _instanceClaim;
    private static CancellationTokenSource? _listening;
    private static ILogger _log = Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

    /// <summary>The uninstaller's switch: remove what the program registered and downloaded, then exit.</summary>
    public const string UninstallCleanupSwitch = "--uninstall-cleanup";

    /// <summary>Opens the backdrop probe alone, beside a running copy, to check translucent surfaces over it.</summary>
    public const string BackdropProbeSwitch = "--backdrop-probe";

    public static ElevationState Elevation { get; private set; } = new(false, false);

    /// <summary>One copy runs per data folder; the pipe that reaches it is named after the folder.</summary>
    private static string PipeName => "HexFile-" + Convert.ToHexString(
        SHA256.HashData(Encoding.UTF8.GetBytes(UserDataStore.DataDirectory)))[..16];

    [STAThread]
    public static int Main(string[] args)
    {
        var log = _log = StartupDiagnostics.CreateEarlyLogger(UserDataStore.LogDirectory);
        StartupDiagnostics.LogUnhandledExceptions(log);
        Elevation = ElevationState.Current();
        var assembly = typeof(Program).Assembly;
        log.LogInformation(StartupDiagnostics.Describe(
            assembly.GetName().Version?.ToString(3) ?? "0.0.0",
            Environment.ProcessPath,
            StartupDiagnostics.InstallKind(IsInstalled(), assembly.GetCustomAttribute<DebuggableAttribute>()?.IsJITOptimizerDisabled != true),
            Elevation,
            StartupDiagnostics.OperatingSystemText(),
            args.Length));

        if (args.Contains(UninstallCleanupSwitch))
            return UninstallCleanup.Run() ? 0 : 1;
        if (args.Contains(BackdropProbeSwitch))
            return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

        if (!ClaimInstance())
        {
            var result = ForwardToRunningInstance(args);
            log.LogInformation("Another copy is running; this start was handed to it: {Result}", result);
            return result == ForwardResult.Delivered ? 0 : 1;
        }

        try
        {
            return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        finally
        {
            ReleaseInstance();
        }
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UsePlatformDetect()
        .ConfigureFonts(fonts => fonts.AddFontCollection(new PelritorFontCollection()))
        .LogToTrace();

    /// <summary>Gives up the claim and stops answering, so a new copy can take over.</summary>
    public static void ReleaseInstance()
    {
        lock (InstanceLock)
        {
            _listening?.Cancel();
            _listening = null;
            _instanceClaim?.Dispose();
            _instanceClaim = null;
        }
    }

    /// <summary>Takes the claim back after a handover that did not happen.</summary>
    public static void ReacquireInstance() => ClaimInstance();

    private static bool ClaimInstance()
    {
        lock (InstanceLock)
        {
            if (_instanceClaim is not null) return true;
            try
            {
                Directory.CreateDirectory(UserDataStore.DataDirectory);
                // Held open without sharing for the life of the process; the system lets go of it
                // when the process ends, however it ends.
                _instanceClaim = new FileStream(Path.Combine(UserDataStore.DataDirectory, "instance.lock"),
                    FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                // A data folder that cannot be written cannot hold a claim either; run unclaimed.
                return true;
            }
            _listening = new CancellationTokenSource();
            var token = _listening.Token;
            // Off the caller's thread: a claim taken back on the UI thread must not wait there for
            // the listener it replaces, whose end may be queued on that same thread.
            _ = Task.Run(() => ListenAsync(PipeName, token));
            return true;
        }
    }

    /// <summary>
    /// Answers later starts: each one is acknowledged and brings the main window forward, with the
    /// quick menu for the files it was given.
    /// </summary>
    private static async Task ListenAsync(string name, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                await using var pipe = new NamedPipeServerStream(name, PipeDirection.InOut, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
                await pipe.WaitForConnectionAsync(token);
                using var reader = new StreamReader(pipe, leaveOpen: true);
                await using var writer = new StreamWriter(pipe, leaveOpen: true);
                var arguments = JsonSerializer.Deserialize<string[]>(await reader.ReadLineAsync(token) ?? "[]") ?? [];
                await writer.WriteLineAsync("ok");
                await writer.FlushAsync(token);
                _log.LogInformation("A second start handed over {Count} argument(s)", arguments.Length);
                Dispatcher.UIThread.Post(() =>
                {
                    App.ShowMainWindow();
                    App.OpenFiles(arguments);
                });
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
            {
                // A caller that breaks off or sends nonsense is dropped; the next one is served.
            }
        }
    }

    private static ForwardResult ForwardToRunningInstance(string[] args)
    {
        try
        {
            using var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.CurrentUserOnly);
            pipe.Connect(3000);
            using var writer = new StreamWriter(pipe, leaveOpen: true) { AutoFlush = true };
            // Paths are made whole here, since the running copy has another working folder.
            writer.WriteLine(JsonSerializer.Serialize(args.Select(arg => ConversionService.Exists(arg) ? Path.GetFullPath(arg) : arg)));
            using var reader = new StreamReader(pipe, leaveOpen: true);
            return reader.ReadLine() == "ok" ? ForwardResult.Delivered : ForwardResult.NoAnswer;
        }
        catch (UnauthorizedAccessException)
        {
            return ForwardResult.AccessDenied;
        }
        catch (Exception ex) when (ex is TimeoutException or IOException)
        {
            return ForwardResult.NoAnswer;
        }
    }

    private static bool IsInstalled()
    {
        string[] roots = OperatingSystem.IsWindows()
            ? [Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)]
            : OperatingSystem.IsMacOS() ? ["/Applications/"] : ["/usr/", "/opt/"];
        return roots.Any(root => root.Length > 0 && AppContext.BaseDirectory.StartsWith(root, StringComparison.OrdinalIgnoreCase));
    }
}
