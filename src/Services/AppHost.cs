/*
 * Builds the program's one service container and hands out its services through Get, which throws
 * before Start has run and after Stop. Logging goes to a file when the log folder allows it, and
 * the platform services are chosen by operating system when first asked for. Most types are
 * singletons, but the home, about, toolbar and engines page view models are made anew on each
 * request. Stop disposes the container, and with it the disposable services it created.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Pelritor.App.ViewModels.Pages;
using Pelritor.Core.Conversion;
using Pelritor.Core.Localization;
using Pelritor.Core.Platform;
using Pelritor.Core.Settings;
using Pelritor.Engines.Archives;
using Pelritor.Engines.Documents;
using Pelritor.Engines.Images;
using Pelritor.Engines.Media;
using Pelritor.Engines.Pdf;
using Pelritor.Persistence;
using Pelritor.Platform.Linux;
using Pelritor.Platform.MacOS;
using Pelritor.Platform.Windows;

namespace Pelritor.App.Services;

/// <summary>The one service container; every service in it is shared.</summary>
public static class AppHost
{
    private static ServiceProvider? _services;

    /// <summary>Builds the container once the application and its resources exist.</summary>
    public static void Start()
    {
        var services = new ServiceCollection();
        services.AddLogging(logging =>
        {
            try
            {
                logging.AddProvider(new FileLoggerProvider(UserDataStore.LogDirectory));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                // Without a writable log folder the program runs without a log.
            }
        });
        services.AddSingleton<UserDataStore>();
        services.AddSingleton<ILocalizer, LocalizationService>();
        // The factory runs on first request, not at registration, and only the Linux services take
        // a logger.
        services.AddSingleton<IPlatformServices>(provider =>
            OperatingSystem.IsWindows() ? new WindowsPlatformServices() :
            OperatingSystem.IsMacOS() ? new MacOSPlatformServices() :
            new LinuxPlatformServices(provider.GetRequiredService<ILogger<LinuxPlatformServices>>()));
        services.AddSingleton<ThemeService>();
        services.AddSingleton<SettingsExperienceService>();
        services.AddSingleton<WindowService>();
        services.AddSingleton<HelpContentService>();
        // Converters in their default order of priority.
        services.AddSingleton<IConverter, ImageConverter>();
        services.AddSingleton<IConverter, PdfConverter>();
        services.AddSingleton<IConverter, TiffConverter>();
        services.AddSingleton<IConverter, ZipConverter>();
        services.AddSingleton<IConverter, FfmpegConverter>();
        services.AddSingleton<IConverter, PandocConverter>();
        services.AddSingleton<IConverter, LibreOfficeConverter>();
        services.AddSingleton<ConverterCatalog>();
        // The journal's folder sits inside the data folder and is only combined when the journal
        // is first asked for.
        services.AddSingleton<IJobJournal>(_ => new JobJournal(Path.Combine(UserDataStore.DataDirectory, "jobs")));
        services.AddSingleton<JobQueue>();
        services.AddSingleton<MemoryTrimmer>();
        services.AddSingleton<EngineDownloadService>();
        services.AddSingleton<ConversionService>();
        services.AddSingleton(_ => QuickMenuAppearanceLibrary.Load());
        // Probing creates a window, so it must run after the application exists; as a factory it
        // waits until first asked for.
        services.AddSingleton(_ => AppearanceCapabilities.Probe());
        services.AddSingleton<RadialController>();
        services.AddSingleton<DropDockService>();
        services.AddSingleton<ElevationService>();
        services.AddTransient<HomePageViewModel>();
        // Unlike the other page view models, one theme page instance is kept and handed back on
        // every request.
        services.AddSingleton<ThemePageViewModel>();
        services.AddTransient<AboutPageViewModel>();
        services.AddTransient<ToolbarPageViewModel>();
        services.AddTransient<EnginesPageViewModel>();
        _services = services.BuildServiceProvider();
        // Nothing asks for the trimmer; it follows the queue from the start.
        Get<MemoryTrimmer>();
        // UpdateService gets its logger through a static property, because it is not registered in
        // this container.
        UpdateService.Log = Get<ILoggerFactory>().CreateLogger(typeof(UpdateService).FullName!);
    }

    /// <summary>
    /// GetRequiredService throws when T is not registered; a container that is not built gives
    /// InvalidOperationException instead.
    /// </summary>
    public static T Get<T>() where T : notnull =>
        (_services ?? throw new InvalidOperationException("The services are not started.")).GetRequiredService<T>();

    public static void Stop()
    {
        // Clearing the field afterwards makes later Get calls throw rather than reach a disposed
        // container.
        _services?.Dispose();
        _services = null;
    }
}
