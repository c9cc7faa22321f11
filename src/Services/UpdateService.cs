using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Pelritor.App.Services;

/// <summary>Versions, the release repository and the trusted publisher of updates.</summary>
public static class UpdateService
{
    public const string RepositoryUrl = "https://github.com/ExampleDev/hex-file";

    /// <summary>Exact subject of the certificate that signs the Windows installer.</summary>
    public const string TrustedWindowsPublisher = "CN=ExampleDev, O=ExampleDev, C=US";

    /// <summary>Where <see cref="Diagnostics"/> writes; set once the log exists.</summary>
    internal static ILogger Log { get; set; } = NullLogger.Instance;

    public static void Diagnostics(string message) => Log.LogInformation("Update: {Message}", message);

    /// <summary>
    /// Reads "1.2.3", "v1.2.3", "1.2.3-rc1" or "1.2.3+build" as 1.2.3; a missing patch counts
    /// as 0. The suffixes only matter to <see cref="IsNewer"/>.
    /// </summary>
    public static bool TryParse(string? text, out Version version)
    {
        version = new Version();
        var core = text?.Trim().TrimStart('v', 'V').Split('+')[0].Split('-')[0];
        if (!Version.TryParse(core, out var parsed) || parsed.Revision != -1)
            return false;
        version = new Version(parsed.Major, parsed.Minor, Math.Max(parsed.Build, 0));
        return true;
    }

    /// <summary>A higher version, or the release of a prerelease that is installed.</summary>
    public static bool IsNewer(string candidate, string current)
    {
        if (!TryParse(candidate, out var offered) || !TryParse(current, out var installed))
            return false;
        return offered > installed || offered == installed && IsPrerelease(current) && !IsPrerelease(candidate);
    }

    /// <summary>An https address of one GitHub repository: https://github.com/owner/name.</summary>
    public static bool IsValidReleaseRepository(string url)
    {
        if (!Uri.TryCreate(url.TrimEnd('/'), UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps ||
            uri.Host != "github.com" || !uri.IsDefaultPort || uri.Query.Length > 0 || uri.Fragment.Length > 0 || uri.UserInfo.Length > 0)
            return false;
        var parts = uri.AbsolutePath.Trim('/').Split('/');
        return parts.Length == 2 && parts.All(part => part.Length > 0 && part.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_' or '.'));
    }

    /// <summary>
    /// The client updates are fetched with: it follows no redirect and decompresses nothing, so
    /// what arrives is what was signed. With <paramref name="server"/> set, connections to the
    /// update host are made to that address; its certificate must still be trusted for the host.
    /// </summary>
    internal static HttpClient CreateHttpClient(string? server)
    {
        var handler = new SocketsHttpHandler { AllowAutoRedirect = false, AutomaticDecompression = DecompressionMethods.None };
        if (Uri.TryCreate(server, UriKind.Absolute, out var address))
        {
            var updateHost = new Uri(SignedUpdateManifest.ManifestUrl).Host;
            handler.ConnectCallback = async (context, cancellationToken) =>
            {
                var endpoint = context.DnsEndPoint.Host == updateHost ? new DnsEndPoint(address.Host, address.Port) : context.DnsEndPoint;
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                try
                {
                    await socket.ConnectAsync(endpoint, cancellationToken);
                    return new NetworkStream(socket, ownsSocket: true);
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            };
        }
        return new HttpClient(handler);
    }

    private static bool IsPrerelease(string text) => text.Split('+')[0].Contains('-', StringComparison.Ordinal);
}
