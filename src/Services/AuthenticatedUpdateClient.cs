/*
 * Fetches a signed update manifest and downloads the installer it names, rejecting anything that
 * does not match the signed values. CheckAsync reads the manifest into memory under a size cap and
 * passes the bytes, trust settings and current time to SignedUpdateManifest.Verify. DownloadAsync
 * takes that result, checks again that it is still eligible, and streams the installer into a
 * uniquely named partial file. The file is moved into place only after VerifyArtifactAsync
 * confirms its size, SHA-256 hash and publisher signature. Both requests go through GetAsync,
 * which rejects redirects, partial content, responses from a different URL and encoded bodies.
 */
using System.Security.Cryptography;
using System.Net;

namespace Pelritor.App.Services;

internal sealed class AuthenticatedUpdateClient(
    HttpClient http, UpdateTrust trust, IUpdatePublisherVerifier publisher, TimeProvider? timeProvider = null)
{
    /// <summary>
    /// The clock can be injected; when none is given, system time is used for manifest verification
    /// and the expiry check.
    /// </summary>
    private readonly TimeProvider _time = timeProvider ?? TimeProvider.System;
    internal async Task<AuthenticatedUpdate> CheckAsync(string currentVersion, CancellationToken cancellationToken)
    {
        using var stall = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        stall.CancelAfter(TimeSpan.FromSeconds(30));
        using var response = await GetAsync(new(SignedUpdateManifest.ManifestUrl), stall.Token);
        // The declared length may be absent, so the loop below also enforces the cap on the bytes
        // actually read.
        if (response.Content.Headers.ContentLength is > SignedUpdateManifest.MaxEnvelopeBytes) throw new InvalidDataException("Update manifest exceeds its maximum size.");
        await using var stream = await response.Content.ReadAsStreamAsync(stall.Token);
        using var memory = new MemoryStream();
        var buffer = new byte[8192];
        int read;
        while ((read = await stream.ReadAsync(buffer, stall.Token)) != 0)
        {
            // Calling CancelAfter again after each chunk restarts the timer, so the 30 seconds
            // limits a stall between reads, not the whole transfer.
            stall.CancelAfter(TimeSpan.FromSeconds(30));
            if (memory.Length + read > SignedUpdateManifest.MaxEnvelopeBytes) throw new InvalidDataException("Update manifest exceeds its maximum size.");
            await memory.WriteAsync(buffer.AsMemory(0, read), stall.Token);
        }
        return SignedUpdateManifest.Verify(memory.ToArray(), trust, currentVersion, _time.GetUtcNow());
    }
    internal async Task<string> DownloadAsync(AuthenticatedUpdate release, string folder, IProgress<int>? progress, CancellationToken cancellationToken)
    {
        // The release may have expired since CheckAsync returned, so expiry is compared against
        // the current time again here.
        if (!release.IsNewer || release.ExpiresAt <= _time.GetUtcNow() ||
            !SignedUpdateManifest.IsTrustedDownload(release.DownloadUri.AbsoluteUri, release.Version, release.FileName, out var exactUri))
            throw new InvalidDataException("This authenticated update is no longer eligible for download.");
        Directory.CreateDirectory(folder);
        var target = Path.Combine(folder, release.FileName);
        // An existing file is returned only if it passes full verification; if it fails,
        // VerifyArtifactAsync throws and the file is left in place.
        if (File.Exists(target))
        {
            await VerifyArtifactAsync(target, release, cancellationToken);
            progress?.Report(100);
            return target;
        }
        // The random suffix keeps concurrent downloads apart, and FileMode.CreateNew fails instead
        // of overwriting an existing file.
        var partial = target + "." + Guid.NewGuid().ToString("N") + ".part";
        try
        {
            using var stall = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            stall.CancelAfter(TimeSpan.FromSeconds(30));
            using var response = await GetAsync(release.DownloadUri, stall.Token);
            if (response.Content.Headers.ContentLength is { } declaredSize && declaredSize != release.Size)
                throw new InvalidDataException("Update installer length does not match the signed manifest.");
            await using (var source = await response.Content.ReadAsStreamAsync(stall.Token))
            await using (var output = new FileStream(partial, FileMode.CreateNew, FileAccess.Write, FileShare.None, 80 * 1024, true))
            {
                var buffer = new byte[80 * 1024];
                long received = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, stall.Token)) != 0)
                {
                    stall.CancelAfter(TimeSpan.FromSeconds(30));
                    received += read;
                    if (received > release.Size) throw new InvalidDataException("Update installer exceeds the signed size.");
                    await output.WriteAsync(buffer.AsMemory(0, read), stall.Token);
                    // Progress stops at 99 until verification succeeds; for example, 512 of 1024
                    // bytes received reports 50.
                    progress?.Report((int)Math.Min(99, received * 100 / release.Size));
                }
                // A stream that ends early fails here, because only an overlong stream is caught
                // inside the loop.
                if (received != release.Size) throw new InvalidDataException("Update installer download is incomplete.");
            }
            // The hash is computed only after the file stream is closed, so every written byte is
            // included.
            await VerifyArtifactAsync(partial, release, cancellationToken);
            // After the move, the delete in the finally block finds no partial file and does
            // nothing.
            File.Move(partial, target);
            progress?.Report(100);
            return target;
        }
        finally { try { File.Delete(partial); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { } }
    }
    private async Task VerifyArtifactAsync(string path, AuthenticatedUpdate release, CancellationToken cancellationToken)
    {
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 80 * 1024, true);
        // The size is checked first, so a wrong-sized file fails without being hashed.
        if (stream.Length != release.Size) throw new InvalidDataException("Update installer size does not match the signed manifest.");
        // The lowercase hex digest is compared ordinally, so the manifest must store the hash in
        // lowercase.
        var hash = Convert.ToHexStringLower(await SHA256.HashDataAsync(stream, cancellationToken));
        if (!hash.Equals(release.Sha256, StringComparison.Ordinal)) throw new InvalidDataException("Update installer hash does not match the signed manifest.");
        if (!publisher.Verify(path, trust.PublisherSpkiSha256))
            throw new InvalidDataException("Update installer does not have the trusted Windows publisher signature.");
    }
    private async Task<HttpResponseMessage> GetAsync(Uri uri, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, uri);
        request.Headers.Accept.ParseAdd(uri.AbsoluteUri == SignedUpdateManifest.ManifestUrl ? "application/json" : "application/octet-stream");
        // ResponseHeadersRead returns once the headers arrive; the caller streams and disposes the
        // body.
        var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        try
        {
            var code = (int)response.StatusCode;
            // A 206 status would pass EnsureSuccessStatusCode, so it is rejected explicitly.
            if ((code >= 300 && code <= 399) || response.StatusCode == HttpStatusCode.PartialContent)
                throw new InvalidDataException("Update responses must not redirect or contain partial content.");
            response.EnsureSuccessStatusCode();
            // If the handler followed a redirect, RequestUri holds the final address, which
            // differs from the requested one.
            if (response.RequestMessage?.RequestUri is { } actual && actual != uri)
                throw new InvalidDataException("Update response came from a different URL.");
            // Encoded bodies are refused so that the size and hash checks apply to the raw bytes.
            if (response.Content.Headers.ContentEncoding.Count != 0)
                throw new InvalidDataException("Encoded update responses are not supported.");
            return response;
        }
        catch { response.Dispose(); throw; }
    }
}
