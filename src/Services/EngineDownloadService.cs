using System.IO.Compression;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Pelritor.Core.Conversion;
using Pelritor.Core.Localization;
using Pelritor.Core.Settings;
using Pelritor.Engines.Infrastructure;

namespace Pelritor.App.Services;

/// <summary>
/// Installs the tool packages that the package server's index offers into
/// EngineEnvironment.DownloadRoot, one at a time, and keeps each package's status.
/// </summary>
public sealed class EngineDownloadService
{
    private const string VersionMarker = ".version";

    private static readonly HttpClient Http = new();
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly UserDataStore _store;
    private readonly ConverterCatalog _catalog;
    private readonly ILocalizer _loc;
    private readonly ILogger<EngineDownloadService> _log;
    private readonly SemaphoreSlim _oneAtATime = new(1);
    private readonly Dictionary<EnginePackageState, CancellationTokenSource> _running = [];

    /// <summary>The address the index was last read from; null while no read succeeded.</summary>
    private string? _indexFrom;

    public EngineDownloadService(UserDataStore store, ConverterCatalog catalog, ILocalizer loc, ILogger<EngineDownloadService> log)
    {
        _store = store;
        _catalog = catalog;
        _loc = loc;
        _log = log;
        Packages = EngineDownloads.Packages.Select(package => new EnginePackageState(package, loc)).ToList();
        RefreshStatus();
    }

    public IReadOnlyList<EnginePackageState> Packages { get; }

    public bool IsBusy => Packages.Any(package => package.IsBusy);

    /// <summary>Completes once the package server's index, as last asked for, is read or could not be.</summary>
    public Task IndexLoaded { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Downloads the package's files, refuses any whose size or SHA-256 is not the index's, and
    /// unpacks them through a staging folder into DownloadRoot/&lt;id&gt;. A failure leaves the
    /// package Failed with its error; a cancel leaves it as it was; neither leaves partial files.
    /// </summary>
    public async Task InstallAsync(EnginePackageState state)
    {
        if (_running.ContainsKey(state)) return;
        using var cancel = new CancellationTokenSource();
        _running[state] = cancel;
        var id = state.Package.Id;
        var staging = Path.Combine(EngineEnvironment.DownloadRoot, id + ".staging");
        state.Error = null;
        state.Progress = 0;
        state.Status = EnginePackageStatus.Queued;
        try
        {
            await _oneAtATime.WaitAsync(cancel.Token);
            try
            {
                await IndexLoaded;
                var package = state.Package;
                if (!EngineDownloads.CanDownload(package))
                    throw new InvalidOperationException(_loc["engines.error.not_offered"]);
                Delete(staging);
                Directory.CreateDirectory(staging);
                state.Status = EnginePackageStatus.Downloading;
                var files = new List<string>();
                long received = 0;
                foreach (var component in package.Components)
                {
                    var file = Path.Combine(staging, $"{files.Count}.zip");
                    received = await DownloadAsync(component, file, received, EngineDownloads.DownloadSize(package), state, cancel.Token);
                    files.Add(file);
                }

                state.Status = EnginePackageStatus.Unpacking;
                var unpacked = Path.Combine(staging, id);
                foreach (var file in files)
                    await ZipFile.ExtractToDirectoryAsync(file, unpacked, overwriteFiles: true, cancel.Token);
                if (EngineEnvironment.FolderWithPrograms(id, unpacked) is null)
                    throw new InvalidDataException(_loc["engines.error.programs_missing"]);
                File.WriteAllText(Path.Combine(unpacked, VersionMarker), package.Version);
                var target = Path.Combine(EngineEnvironment.DownloadRoot, id);
                cancel.Token.ThrowIfCancellationRequested();
                Delete(target);
                Directory.Move(unpacked, target);
                _log.LogInformation("Installed the {Package} package {Version} into {Folder}", id, package.Version, target);
            }
            finally
            {
                _oneAtATime.Release();
            }
            ReadStatus(state);
            _catalog.Refresh();
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            ReadStatus(state);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            _log.LogWarning(ex, "Installing the {Package} package failed", id);
            state.Error = ex.Message;
            state.Status = EnginePackageStatus.Failed;
        }
        finally
        {
            _running.Remove(state);
            Delete(staging);
        }
    }

    public void Cancel(EnginePackageState state)
    {
        if (_running.TryGetValue(state, out var cancel))
            cancel.Cancel();
        // Marked as queued by a batch that has not come to it yet.
        else if (state.IsBusy)
            ReadStatus(state);
    }

    /// <summary>Deletes the downloaded copy, never an own copy; false while it installs or when its files are held.</summary>
    public bool Uninstall(EnginePackageState state)
    {
        if (state.IsBusy || !Delete(Path.Combine(EngineEnvironment.DownloadRoot, state.Package.Id)))
            return false;
        ReadStatus(state);
        _catalog.Refresh();
        return true;
    }

    /// <summary>
    /// Reads each idle package's status from the settings and the disk, and the index again unless
    /// it already came from the address now set, so that a server started since is found.
    /// </summary>
    public void RefreshStatus()
    {
        foreach (var package in Packages.Where(package => !package.IsBusy))
            ReadStatus(package);
        if (_indexFrom is null || _indexFrom != _store.Settings.EnginePackageServer)
            IndexLoaded = ReadIndexAsync();
    }

    private async Task ReadIndexAsync()
    {
        var server = _store.Settings.EnginePackageServer;
        _indexFrom = null;
        IReadOnlyList<EnginePackage> offered = [];
        if (!string.IsNullOrWhiteSpace(server))
        {
            try
            {
                var index = new Uri(new Uri(server), "index.json");
                var read = await Http.GetFromJsonAsync<PackageIndex>(index, Json);
                // Addresses in the index may be relative to it.
                offered = (read?.Packages ?? [])
                    .Where(package => package.Platform == EngineDownloads.Platform)
                    .Select(package => package with
                    {
                        Components = [.. package.Components.Select(component => component with { Url = new Uri(index, component.Url).AbsoluteUri })]
                    })
                    .ToList();
                _indexFrom = server;
            }
            catch (Exception ex) when (ex is HttpRequestException or JsonException or UriFormatException or TaskCanceledException)
            {
                _log.LogWarning(ex, "The package server at {Server} gave no index", server);
            }
        }
        foreach (var state in Packages)
            state.Package = offered.FirstOrDefault(package => package.Id == state.Package.Id) ?? new EnginePackage(state.Package.Id);
    }

    /// <summary>Writes one file of a package, adding to the package's progress; returns the bytes received so far.</summary>
    private async Task<long> DownloadAsync(EngineComponent component, string file, long received, long total,
        EnginePackageState state, CancellationToken cancellationToken)
    {
        using var response = await Http.GetAsync(component.Url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();
        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
        await using var target = File.Create(file);
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        var buffer = new byte[81920];
        long length = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
        {
            length += read;
            // A file longer than the index says is refused without reading the rest.
            if (length > component.Size) break;
            hash.AppendData(buffer, 0, read);
            await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
            state.Progress = Math.Floor((received + length) * 100d / Math.Max(total, 1));
        }
        if (length != component.Size)
            throw new InvalidDataException(_loc["engines.error.size"]);
        if (!Convert.ToHexString(hash.GetHashAndReset()).Equals(component.Sha256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException(_loc["engines.error.hash"]);
        return received + length;
    }

    /// <summary>The own copy when one is set and holds the programs, else the downloaded copy, else none.</summary>
    private void ReadStatus(EnginePackageState state)
    {
        var id = state.Package.Id;
        var folder = Path.Combine(EngineEnvironment.DownloadRoot, id);
        var marker = Path.Combine(folder, VersionMarker);
        state.InstalledVersion = File.Exists(marker) ? File.ReadAllText(marker) : null;
        state.Status =
            _store.Settings.EngineOwnCopies.TryGetValue(id, out var own) && EngineEnvironment.FolderWithPrograms(id, own) is not null
                ? EnginePackageStatus.OwnCopy
                : EngineEnvironment.FolderWithPrograms(id, folder) is not null
                    ? EnginePackageStatus.Installed
                    : EnginePackageStatus.NotInstalled;
    }

    private bool Delete(string folder)
    {
        try
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, recursive: true);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.LogWarning(ex, "Could not delete {Folder}", folder);
            return false;
        }
    }

    /// <summary>The package server's index: the packages it offers, each for one platform.</summary>
    private sealed record PackageIndex(IReadOnlyList<EnginePackage> Packages);
}
