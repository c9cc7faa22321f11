// Stand-in for the engine package server, which can't be had. It builds a zip for each package
// from the programs installed on the machine it runs on, writes an index of them with their real
// sizes and SHA-256 hashes, and serves both on 127.0.0.1. Not part of the program.
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;

namespace Pelritor.Stubs;

/// <summary>Serves index.json and one zip a package, as the program's EngineDownloadService reads them.</summary>
public sealed class PackageServer : IDisposable
{
    /// <summary>
    /// The programs the program checks for in each package, found on this machine's PATH.
    /// LibreOffice is left out: it is an installation of thousands of files tied to its folder,
    /// so the program offers it as a manual install.
    /// </summary>
    private static readonly Dictionary<string, string[]> Programs = new()
    {
        ["ffmpeg"] = ["ffmpeg"],
        ["pandoc"] = ["pandoc"]
    };

    private readonly HttpListener _listener = new();
    private readonly string _folder;

    private PackageServer(int port, string folder)
    {
        _folder = folder;
        Address = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Address);
    }

    /// <summary>The address to set as the program's EnginePackageServer.</summary>
    public string Address { get; }

    /// <summary>Where the served files are.</summary>
    public string Folder => _folder;

    public static PackageServer Start(int port, string folder, IEnumerable<string> packageIds)
    {
        Directory.CreateDirectory(folder);
        var platform = (OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "macos" : "linux")
            + "-" + RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();
        var packages = packageIds.Where(Programs.ContainsKey).Select(id => Build(id, platform, folder)).ToList();
        File.WriteAllText(Path.Combine(folder, "index.json"), JsonSerializer.Serialize(new { packages },
            new JsonSerializerOptions(JsonSerializerDefaults.Web) { WriteIndented = true }));
        var server = new PackageServer(port, folder);
        server._listener.Start();
        // Off the caller's context, so that the server answers whatever the caller's thread does.
        _ = Task.Run(server.ServeAsync);
        return server;
    }

    /// <summary>The package's zip of its programs and its entry in the index.</summary>
    private static object Build(string id, string platform, string folder)
    {
        var name = $"{id}-{platform}.zip";
        var zip = Path.Combine(folder, name);
        File.Delete(zip);
        long installedSize = 0;
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            foreach (var program in Programs[id])
            {
                var file = OperatingSystem.IsWindows() ? program + ".exe" : program;
                var path = Find(file) ?? throw new FileNotFoundException($"{file} is not on the PATH");
                installedSize += new FileInfo(path).Length;
                archive.CreateEntryFromFile(path, file, CompressionLevel.Fastest);
            }
        }
        using var stream = File.OpenRead(zip);
        var sha256 = Convert.ToHexStringLower(SHA256.HashData(stream));
        // The start of the hash, so that other programs make another version.
        return new { id, platform, version = sha256[..12], installedSize, components = new[] { new { url = name, size = stream.Length, sha256 } } };
    }

    /// <summary>The program's file on the PATH, its links followed to the file itself.</summary>
    private static string? Find(string file)
    {
        var found = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Select(folder => Path.Combine(folder, file)).FirstOrDefault(File.Exists);
        return found is null ? null : new FileInfo(found).ResolveLinkTarget(returnFinalTarget: true)?.FullName ?? found;
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    /// <summary>A file of the folder by its name; anything else is not found.</summary>
    private async Task Answer(HttpListenerContext context)
    {
        using var response = context.Response;
        var name = Path.GetFileName(context.Request.Url?.AbsolutePath ?? "");
        var path = Path.Combine(_folder, name);
        if (name.Length == 0 || !File.Exists(path))
        {
            response.StatusCode = 404;
            return;
        }
        try
        {
            await using var file = File.OpenRead(path);
            response.ContentLength64 = file.Length;
            await file.CopyToAsync(response.OutputStream);
        }
        catch (Exception ex) when (ex is HttpListenerException or IOException)
        {
            // The program stopped reading, as a cancelled download does.
        }
    }

    public void Dispose() => _listener.Close();
}
