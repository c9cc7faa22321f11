namespace Pelritor.App.Services;

/// <summary>
/// Implementations report whether the file at path carries a signature whose publisher key hashes
/// to the given SPKI SHA-256 value.
/// </summary>
internal interface IUpdatePublisherVerifier
{
    /// <summary>
    /// Whether the file is signed by the publisher whose key has the given SPKI SHA-256.
    /// </summary>
    bool Verify(string path, string publisherSpkiSha256);
}
