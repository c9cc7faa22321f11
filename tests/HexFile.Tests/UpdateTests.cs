/*
 * Checks how signed update manifests are verified and how release notes are parsed. A single P-256
 * key signs the serialized JSON payload. Envelope wraps the payload bytes and the signature in
 * base64 next to a key id. Verify is given a trust built from the same public key, an installed
 * version and a fixed clock. Each refusal case breaks exactly one condition of an otherwise valid
 * envelope and expects InvalidDataException.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Pelritor.App.Services;

namespace Pelritor.App.Tests;

public class UpdateTests
{
    /// <summary>
    /// The fixed clock falls inside the payload's publish-to-expiry window; thirty days later is
    /// past its expiry.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 12, 1, 12, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// One key is made per test run and shared by signing and by the trust's public key.
    /// </summary>
    private static readonly ECDsa Key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private static readonly UpdateTrust Trust = new("release-1",
        Convert.ToBase64String(Key.ExportSubjectPublicKeyInfo()), new string('a', 64));

    /// <summary>
    /// The default version is newer than the 1.3.2 most tests install, so the plain envelope is
    /// accepted.
    /// </summary>
    private static Dictionary<string, object> Payload(string version = "1.4.0") => new()
    {
        ["schemaVersion"] = 1, ["product"] = "HexFile", ["channel"] = "stable", ["platform"] = "windows-x64",
        ["version"] = version, ["publishedAt"] = "2026-11-30T12:00:00Z", ["expiresAt"] = "2026-12-20T12:00:00Z",
        ["download"] = new Dictionary<string, object>
        {
            ["fileName"] = $"HexFile-{version}-win-x64-Setup.exe",
            ["url"] = $"https://updates.example/wp-content/uploads/hex-file/releases/{version}/HexFile-{version}-win-x64-Setup.exe",
            ["size"] = 1234, ["sha256"] = new string('B', 64)
        },
        ["notesBody"] = "<!-- update\nlevel: required\nen: Faster\n-->"
    };

    private static byte[] Envelope(Dictionary<string, object> payload, string keyId = "release-1", Action<byte[]>? tamper = null)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        // P1363 format writes r and s as fixed-length fields back to back, 64 bytes for P-256.
        var signature = Key.SignData(bytes, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        // Tampering runs after signing, so the changed bytes no longer match the signature.
        tamper?.Invoke(bytes);
        return JsonSerializer.SerializeToUtf8Bytes(new
        {
            keyId, payloadBase64 = Convert.ToBase64String(bytes), signatureBase64 = Convert.ToBase64String(signature)
        });
    }

    [Fact]
    public void ASignedNewerReleaseIsAccepted()
    {
        var update = SignedUpdateManifest.Verify(Envelope(Payload()), Trust, "1.3.2", Now);

        Assert.Equal("1.4.0", update.Version);
        Assert.True(update.IsNewer);
        // The hash was written with uppercase B and comes back lowercase.
        Assert.Equal(new string('b', 64), update.Sha256);
        Assert.Equal(UpdateLevel.Required, ReleaseNotes.Parse(update.Version, update.NotesBody).Level);
    }

    [Fact]
    public void ManifestsThatCannotBeTrustedAreRefused()
    {
        void Refused(byte[] envelope, string installed = "1.3.2", DateTimeOffset? now = null) =>
            Assert.Throws<InvalidDataException>(() => SignedUpdateManifest.Verify(envelope, Trust, installed, now ?? Now));

        Refused(Envelope(Payload(), keyId: "other-key"));
        // Flipping the lowest bit of one payload byte must break the signature check.
        Refused(Envelope(Payload(), tamper: bytes => bytes[10] ^= 1));
        // An installed version newer than the manifest is refused.
        Refused(Envelope(Payload()), installed: "1.5.0");
        Refused(Envelope(Payload()), now: Now.AddDays(30));
        var elsewhere = Payload();
        ((Dictionary<string, object>)elsewhere["download"])["url"] = "https://updates.example/other/HexFile-1.4.0-win-x64-Setup.exe";
        Refused(Envelope(elsewhere));
        var extra = Payload();
        // An unknown extra field is refused.
        extra["channel2"] = "beta";
        Refused(Envelope(extra));
        Refused(Encoding.UTF8.GetBytes("{}"));
    }

    [Fact]
    public void AnEqualReleaseIsNewerOnlyOverAPrerelease()
    {
        Assert.False(SignedUpdateManifest.Verify(Envelope(Payload()), Trust, "1.4.0", Now).IsNewer);
        // 1.4.0 counts as newer than its own prerelease 1.4.0-rc1, but not than 1.4.0.
        Assert.True(SignedUpdateManifest.Verify(Envelope(Payload()), Trust, "1.4.0-rc1", Now).IsNewer);
    }

    [Fact]
    public void ReleaseNotesReadTheirLevelAndSummaries()
    {
        // Only the part before the first colon is the key, so "One: two" stays whole. Repeated en
        // lines collect in order, zh is stored under zh-CN, and the title line is dropped.
        var note = ReleaseNotes.Parse("2.0.0", "# Notes\n<!-- update\nlevel: optional\nen: One: two\nen: Three\nzh: 快\ntitle: ignored\n-->");

        Assert.Equal(UpdateLevel.Optional, note.Level);
        Assert.Equal(["One: two", "Three"], note.Summaries["en"]);
        Assert.Equal(["快"], note.Summaries["zh-CN"]);
        Assert.Equal(2, note.Summaries.Count);
        Assert.Equal(UpdateLevel.Recommended, ReleaseNotes.Parse("2.0.0", "no marker").Level);
        // A marker with no closing tag is ignored, so the default Recommended level applies.
        Assert.Equal(UpdateLevel.Recommended, ReleaseNotes.Parse("2.0.0", "<!-- update\nlevel: required\n").Level);
    }

    [Fact]
    public void ReleasesBetweenTwoVersionsComeNewestFirstOncePerVersion()
    {
        (string, string?)[] releases =
        [
            ("1.0.0", null), ("v1.1.0", "<!-- update\nlevel: required\n-->"), ("1.2.0", null),
            ("1.1.0", null), ("1.3.0", null), ("banana", null)
        ];

        // Only versions above 1.0.0 up to 1.2.0 are kept, newest first. The leading v is dropped,
        // 1.1.0 appears once, and banana is skipped. The kept 1.1.0 carries the required marker,
        // so Highest gives Required; an empty list falls back to Recommended.
        var notes = ReleaseNotes.Between(releases, "1.0.0", "1.2.0");

        Assert.Equal(["1.2.0", "1.1.0"], notes.Select(n => n.Version));
        Assert.Equal(UpdateLevel.Required, ReleaseNotes.Highest(notes));
        Assert.Equal(UpdateLevel.Recommended, ReleaseNotes.Highest([]));
    }
}
