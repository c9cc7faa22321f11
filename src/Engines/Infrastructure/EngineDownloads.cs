using System.Runtime.InteropServices;

namespace Pelritor.Engines.Infrastructure;

/// <summary>The tool packages the program offers, and what downloading one takes.</summary>
public static class EngineDownloads
{
    /// <summary>In the order they are offered; the programs each must hold are EngineEnvironment's.</summary>
    public static IReadOnlyList<EnginePackage> Packages { get; } = [new("ffmpeg"), new("pandoc"), new("libreoffice")];

    /// <summary>This system and processor as the package server's index names them, such as "linux-x64".</summary>
    public static string Platform { get; } =
        (OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "macos" : "linux")
        + "-" + RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();

    /// <summary>False when the package server offers nothing to download for this package here.</summary>
    public static bool CanDownload(EnginePackage package) => package.Components.Count > 0;

    public static long DownloadSize(EnginePackage package) => package.Components.Sum(component => component.Size);
}
