using Pelritor.Core.Formats;

namespace Pelritor.App.Services;

/// <summary>
/// Turn unrecognised dropped formats into a prefilled "supported formats
/// request" link.
/// </summary>
public static class FormatRequest
{
    /// <summary>
    /// Caps distinct extensions, not paths: duplicates collapse first, so ".gif, .GIF, .psd, .xcf,
    /// .heic" yields ".gif, .psd, .xcf" and the rest are dropped.
    /// </summary>
    private const int MaxExtensions = 3;
    private const string GenericUrl = "https://publisher.example/apps/";

    /// <summary>
    /// Distinct, lower-cased extensions in the given paths that no handler can
    /// convert. Folders are ignored because HexFile converts them by creating
    /// an archive and has nothing to request for a folder.
    /// </summary>
    public static IReadOnlyList<string> UnknownExtensions(IEnumerable<string> paths)
        => paths.Where(p => FormatRegistry.DetectFile(p) is null && !Directory.Exists(p))
                .Select(p => FormatRegistry.ExtensionOf(p).ToLowerInvariant())
                .Where(e => e.Length > 0)
                .Distinct()
                .Take(MaxExtensions)
                .Select(e => "." + e)
                .ToList();

    /// <summary>"⁠.gif, .psd" — the wording shown to the user.</summary>
    public static string Label(IReadOnlyList<string> extensions)
        => string.Join(", ", extensions);

    /// <summary>Prefilled request link when the release repository is valid;
    /// otherwise the generic page.</summary>
    public static Uri Url(IReadOnlyList<string> extensions)
        => Url(extensions, UpdateService.RepositoryUrl);

    internal static Uri Url(IReadOnlyList<string> extensions, string repositoryUrl)
    {
        // Without a valid release repository the extensions are discarded and only the generic
        // page opens.
        if (!UpdateService.IsValidReleaseRepository(repositoryUrl))
            return new Uri(GenericUrl, UriKind.Absolute);

        var label = Label(extensions);
        // Trailing slashes are trimmed so "issues" follows a single separator; the same label is
        // escaped separately for the title and extension fields.
        return new Uri($"{repositoryUrl.TrimEnd('/')}/issues/new?template=format_request.yml" +
            $"&title={Uri.EscapeDataString("Format request: " + label)}" +
            $"&extension={Uri.EscapeDataString(label)}", UriKind.Absolute);
    }
}
