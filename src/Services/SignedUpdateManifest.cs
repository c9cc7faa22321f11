/*
 * Checks a signed update envelope and turns it into an AuthenticatedUpdate. Verify first bounds
 * the envelope size, matches its key id to the supplied UpdateTrust and checks a 64-byte
 * fixed-field SHA-256 signature over the decoded payload bytes. Only after that does it parse the
 * payload. The payload must name this product, channel and platform, carry a version no older than
 * the installed one, have a bounded validity window, and describe an installer whose name, URL,
 * size and digest all follow from that version. The private helpers read strings, decode base64,
 * parse timestamps and enforce exact field sets, and they report failures as InvalidDataException.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace Pelritor.App.Services;

internal static class SignedUpdateManifest
{
    internal const string ManifestUrl = "https://updates.example/apps/hex-file/updates/windows-x64/stable.json";
    internal const string DownloadPageUrl = "https://updates.example/apps/hex-file/";
    internal const string ReleasesPath = "/wp-content/uploads/hex-file/releases/";
    /// <summary>
    /// The envelope cap is larger than the payload cap because the payload travels base64-encoded
    /// inside it: 64 KiB of payload becomes 87,384 base64 characters before the other fields are
    /// counted.
    /// </summary>
    internal const int MaxEnvelopeBytes = 96 * 1024;
    internal const int MaxPayloadBytes = 64 * 1024;
    internal const long MaxInstallerBytes = 2L * 1024 * 1024 * 1024;
    /// <summary>
    /// A publishedAt up to five minutes ahead of the caller's clock is still accepted.
    /// </summary>
    private static readonly TimeSpan ClockSkew = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Caps expiresAt minus publishedAt, so a signed manifest cannot stay valid for longer than 31
    /// days.
    /// </summary>
    private static readonly TimeSpan MaximumLifetime = TimeSpan.FromDays(31);

    internal static AuthenticatedUpdate Verify(
        ReadOnlyMemory<byte> envelopeBytes,
        UpdateTrust trust,
        string currentVersion,
        DateTimeOffset now)
    {
        // Both empty and oversized input are rejected before any parsing takes place.
        if (envelopeBytes.Length is 0 or > MaxEnvelopeBytes)
            throw new InvalidDataException("Update manifest is empty or too large.");
        trust.Validate();

        // A depth of 4 is enough for the envelope object and for the payload with its nested
        // download object; anything deeper fails to parse.
        using var envelope = JsonDocument.Parse(envelopeBytes, new() { MaxDepth = 4 });
        // RequireFields also rejects unknown and duplicate names, so the envelope must contain
        // exactly these three fields.
        RequireFields(envelope.RootElement, ["keyId", "payloadBase64", "signatureBase64"]);
        if (Text(envelope.RootElement, "keyId", 64) != trust.KeyId)
            throw new InvalidDataException("The update manifest uses an untrusted signing key.");

        var payloadBytes = Decode(Text(envelope.RootElement, "payloadBase64", MaxEnvelopeBytes), MaxPayloadBytes);
        // Decode accepts 1 to 64 bytes, and the Length check below then rejects any signature
        // shorter than exactly 64.
        var signatureBytes = Decode(Text(envelope.RootElement, "signatureBase64", 128), 64);
        using var key = trust.CreateManifestKey();
        // The signature covers the exact decoded payload bytes, and the payload JSON is parsed
        // only after this check passes.
        if (signatureBytes.Length != 64 || !key.VerifyData(
                payloadBytes,
                signatureBytes,
                HashAlgorithmName.SHA256,
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
            throw new InvalidDataException("Update manifest signature is invalid.");

        using var document = JsonDocument.Parse(payloadBytes, new() { MaxDepth = 4 });
        var root = document.RootElement;
        RequireFields(root, [
            "schemaVersion", "product", "channel", "platform", "version",
            "publishedAt", "expiresAt", "download"
        ], ["notesBody"]);
        // schemaVersion must be a JSON number that fits in Int32 and equals 1; a string "1" is
        // rejected.
        if (root.GetProperty("schemaVersion") is not { ValueKind: JsonValueKind.Number } schemaVersion ||
            !schemaVersion.TryGetInt32(out var schema) ||
            schema != 1 ||
            Text(root, "product", 16) != "HexFile" ||
            Text(root, "channel", 16) != "stable" ||
            Text(root, "platform", 16) != "windows-x64")
            throw new InvalidDataException("Update manifest does not describe this product and platform.");

        var versionText = Text(root, "version", 32);
        // Both versions must parse; if either one fails, the same exception is thrown.
        if (!TryStableVersion(versionText, out var version) ||
            !UpdateService.TryParse(currentVersion, out var current))
            throw new InvalidDataException("Invalid update or installed version.");
        if (version < current)
            throw new InvalidDataException("Update manifest attempts to downgrade the installed application.");
        // An equal version still counts when the installed text before any '+' contains a hyphen,
        // so "2.0.0-beta+abc" is checked as "2.0.0-beta". Otherwise an equal version gives false.
        var isRepair = version > current ||
            currentVersion.Split('+')[0].Contains('-', StringComparison.Ordinal);

        var published = Timestamp(root, "publishedAt");
        var expires = Timestamp(root, "expiresAt");
        // Example: published 10:03 with now 10:00 passes the skew check, but the manifest is still
        // rejected if expires is at or before now or published, or if it lies more than 31 days
        // after published.
        if (published > now + ClockSkew || expires <= now || expires <= published ||
            expires - published > MaximumLifetime)
            throw new InvalidDataException("Update manifest is expired or has an invalid validity period.");

        var download = root.GetProperty("download");
        RequireFields(download, ["fileName", "url", "size", "sha256"]);
        var fileName = Text(download, "fileName", 128);
        // The name is derived from the version text, so version 1.4.2 must use
        // "HexFile-1.4.2-win-x64-Setup.exe".
        if (fileName != $"HexFile-{versionText}-win-x64-Setup.exe")
            throw new InvalidDataException("Unexpected update installer name.");
        if (!IsTrustedDownload(Text(download, "url", 512), versionText, fileName, out var url))
            throw new InvalidDataException("Update installer is outside the product release location.");
        // The size must be an integer from 1 byte up to 2 GiB.
        if (download.GetProperty("size") is not { ValueKind: JsonValueKind.Number } size ||
            !size.TryGetInt64(out var byteSize) || byteSize is <= 0 or > MaxInstallerBytes)
            throw new InvalidDataException("Invalid update installer size.");
        var digest = Text(download, "sha256", 64);
        // The digest must be exactly 64 hex digits, and it is lowercased in the result.
        if (digest.Length != 64 || !digest.All(Uri.IsHexDigit))
            throw new InvalidDataException("Invalid update installer SHA-256.");

        // notesBody is optional and, unlike the other fields, may be empty; it may hold up to
        // 16,384 characters.
        var notes = root.TryGetProperty("notesBody", out _) ? Text(root, "notesBody", 16 * 1024, true) : null;
        return new(
            versionText,
            isRepair,
            published,
            expires,
            fileName,
            url,
            byteSize,
            digest.ToLowerInvariant(),
            notes);
    }

    /// <summary>
    /// Rejects '%' and '\' in the raw text first, so escaping or separator rewriting cannot make it
    /// differ from the parsed URI. It then requires https on the fixed host and default port, with
    /// no user info, query or fragment, and a path of exactly ReleasesPath/version/fileName.
    /// Finally the raw string itself must end with that path.
    /// </summary>
    internal static bool IsTrustedDownload(string url, string version, string fileName, out Uri uri)
    {
        uri = null!;
        if (url.Any(c => c is '%' or '\\')) return false;
        return Uri.TryCreate(url, UriKind.Absolute, out uri!) &&
            uri.Scheme == Uri.UriSchemeHttps &&
            uri.Host.Equals("updates.example", StringComparison.OrdinalIgnoreCase) &&
            uri.IsDefaultPort && uri.UserInfo.Length == 0 && uri.Query.Length == 0 && uri.Fragment.Length == 0 &&
            uri.AbsolutePath == ReleasesPath + version + "/" + fileName &&
            url.EndsWith(uri.AbsolutePath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Build &gt;= 0 requires a third part and Revision == -1 forbids a fourth. The round-trip
    /// comparison rejects non-canonical text: "1.02.3" parses as 1.2.3, which prints differently,
    /// and "1.2" fails on Build.
    /// </summary>
    private static bool TryStableVersion(string text, out Version version) =>
        Version.TryParse(text, out version!) && version.Build >= 0 && version.Revision == -1 &&
        version.ToString(3) == text;

    /// <summary>
    /// Accepts a UTC text ending in 'Z' without fractions, or the round-trip "O" form. Either is
    /// normalized to UTC, and a failure throws.
    /// </summary>
    private static DateTimeOffset Timestamp(JsonElement element, string name)
    {
        if (!DateTimeOffset.TryParseExact(
                Text(element, name, 40),
                ["yyyy-MM-dd'T'HH:mm:ss'Z'", "O"],
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                out var value))
            throw new InvalidDataException("Invalid update timestamp.");
        return value;
    }

    /// <summary>
    /// FormatException is rewrapped so callers only see InvalidDataException, and a decoded length
    /// of zero or over the limit is also rejected.
    /// </summary>
    private static byte[] Decode(string value, int limit)
    {
        try
        {
            var bytes = Convert.FromBase64String(value);
            if (bytes.Length <= 0 || bytes.Length > limit)
                throw new InvalidDataException("Invalid update signature or payload size.");
            return bytes;
        }
        catch (FormatException ex)
        {
            throw new InvalidDataException("Update manifest contains invalid base64.", ex);
        }
    }

    /// <summary>
    /// Callers run RequireFields first because GetProperty throws on a missing name. The limit
    /// counts UTF-16 characters, and non-string values are rejected.
    /// </summary>
    private static string Text(JsonElement element, string name, int limit, bool allowEmpty = false)
    {
        var value = element.GetProperty(name) is { ValueKind: JsonValueKind.String } text ? text.GetString() : null;
        if (value is null || value.Length > limit || (!allowEmpty && value.Length == 0))
            throw new InvalidDataException("Invalid update manifest field: " + name);
        return value;
    }

    /// <summary>
    /// Names compare ordinally, so a differently cased name counts as unknown. A name repeated in
    /// the JSON fails the seen set, and each required name is removed as it appears so leftovers
    /// mean a field is missing.
    /// </summary>
    private static void RequireFields(JsonElement element, string[] required, string[]? optional = null)
    {
        if (element.ValueKind != JsonValueKind.Object)
            throw new InvalidDataException("Update manifest must be an object.");
        var remaining = required.ToHashSet(StringComparer.Ordinal);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var property in element.EnumerateObject())
        {
            if (!seen.Add(property.Name) ||
                (!remaining.Remove(property.Name) && (optional is null || !optional.Contains(property.Name))))
                throw new InvalidDataException("Unexpected or duplicate update manifest field.");
        }
        if (remaining.Count != 0)
            throw new InvalidDataException("Update manifest is missing required fields.");
    }
}
