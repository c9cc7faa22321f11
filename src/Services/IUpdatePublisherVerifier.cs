namespace Pelritor.App.Services;

/// <summary>
/// Implementations report whether the file at path carries a signature whose publisher key hashes
/// to the given SPKI SHA-256 value.
/// </summary>
internal interface IUpdatePublisherVerifier
{
    /// <summary>
    /// هل الملف موقّع من الناشر بمجموع SPKI-SHA256 المعطى
    /// </summary>
    bool Verify(string path, string publisherSpkiSha256);
}
