namespace Pelritor.Core.Platform;

public static class FileSystemPaths
{
    /// <summary>Compares paths as the file system does: ignoring case on Windows and macOS.</summary>
    public static IEqualityComparer<string> Comparer { get; } =
        OperatingSystem.IsWindows() || OperatingSystem.IsMacOS() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
}
