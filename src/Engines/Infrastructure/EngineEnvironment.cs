using System.Collections.Concurrent;
using Pelritor.Core.Settings;

namespace Pelritor.Engines.Infrastructure;

/// <summary>Where the engines' programs are: the user's own copy, a downloaded package, or the system's PATH.</summary>
public static class EngineEnvironment
{
    /// <summary>The programs each engine package must hold.</summary>
    private static readonly Dictionary<string, string[]> Programs = new()
    {
        ["ffmpeg"] = ["ffmpeg"],
        ["pandoc"] = ["pandoc"],
        ["libreoffice"] = ["soffice"]
    };

    private static readonly ConcurrentDictionary<string, string?> SystemCopies = new();

    /// <summary>Engine packages are downloaded into a folder each below this one.</summary>
    public static string DownloadRoot => Path.Combine(UserDataStore.DataDirectory, "engines");

    /// <summary>The path of one of a package's programs, or null when no copy has it.</summary>
    public static string? FindProgram(string packageId, string program, IReadOnlyDictionary<string, string> ownCopies)
    {
        var folder = (ownCopies.TryGetValue(packageId, out var own) ? FolderWithPrograms(packageId, own) : null)
            ?? FolderWithPrograms(packageId, Path.Combine(DownloadRoot, packageId));
        return folder is not null
            ? Path.Combine(folder, FileName(program))
            : SystemCopies.GetOrAdd(program, OnPath);
    }

    /// <summary>
    /// The folder that holds every program of the package: the path itself or the folder of a
    /// program given, or its bin or program subfolder; null when none does.
    /// </summary>
    public static string? FolderWithPrograms(string packageId, string path)
    {
        if (!Programs.TryGetValue(packageId, out var programs)) return null;
        var folder = File.Exists(path) ? Path.GetDirectoryName(path) : path;
        if (string.IsNullOrEmpty(folder)) return null;
        return new[] { folder, Path.Combine(folder, "bin"), Path.Combine(folder, "program") }
            .FirstOrDefault(candidate => programs.All(program => File.Exists(Path.Combine(candidate, FileName(program)))));
    }

    /// <summary>Looks on the PATH again next time, for programs installed or removed meanwhile.</summary>
    public static void ForgetSystemCopies() => SystemCopies.Clear();

    private static string FileName(string program) => OperatingSystem.IsWindows() ? program + ".exe" : program;

    private static string? OnPath(string program) =>
        (Environment.GetEnvironmentVariable("PATH") ?? "")
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Select(folder => Path.Combine(folder, FileName(program)))
            .FirstOrDefault(File.Exists);
}
