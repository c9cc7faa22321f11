/*
 * Checks a downloaded update file on Windows by asking WinVerifyTrust to validate its Authenticode
 * signature, then taking the signer certificate out of the trust state that call leaves behind and
 * re-checking it in managed code. IsTrusted does all the work, and Verify calls it and drops the
 * reason. The native state from the first WinVerifyTrust call travels in trustData and is handed
 * back in the finally block. That block also frees the two CoTaskMem blocks that hold the path and
 * the file-info struct.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Pelritor.App.Services;

/// <summary>
/// Verifies an update in five layers: WinVerifyTrust on the file, a code-signing usage on the
/// signer certificate, a managed chain build with online revocation, an exact subject match, and
/// the signer's key against the pinned SPKI SHA-256.
/// Any failure returns false with a user-facing reason.
/// </summary>
internal sealed class WindowsUpdatePublisher : IUpdatePublisherVerifier
{
    /// <summary>
    /// The reason text is discarded here, so Verify callers get only pass or fail, though IsTrusted
    /// still writes its diagnostics.
    /// </summary>
    public bool Verify(string path, string publisherSpkiSha256) => IsTrusted(path, publisherSpkiSha256, out _);

    public bool IsTrusted(string filePath, string publisherSpkiSha256, out string reason)
    {
        // On other platforms this returns before any unmanaged memory is allocated, so the finally
        // cleanup is never involved.
        if (!OperatingSystem.IsWindows())
        {
            reason = "Windows Authenticode verification is only available on Windows.";
            UpdateService.Diagnostics(reason);
            return false;
        }

        var expected = UpdateService.TrustedWindowsPublisher;
        // Each early return below replaces this text with its own reason, and success sets it to
        // empty.
        reason = "Windows could not verify the update signature.";
        // The path is copied to unmanaged UTF-16 memory before the try starts and is freed in the
        // finally block.
        var fileInfo = new WinTrustFileInfo
        {
            Size = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
            FilePath = Marshal.StringToCoTaskMemUni(filePath),
            FileHandle = nint.Zero,
            KnownSubject = nint.Zero
        };
        var trustData = new WinTrustData
        {
            Size = (uint)Marshal.SizeOf<WinTrustData>(),
            PolicyCallbackData = nint.Zero,
            SipClientData = nint.Zero,
            UiChoice = 2,
            RevocationChecks = 0,
            UnionChoice = 1,
            FileInfo = nint.Zero,
            StateAction = 1,
            StateData = nint.Zero,
            UrlReference = nint.Zero,
            ProviderFlags = 0x00000010,
            UiContext = 0,
            SignatureSettings = nint.Zero
        };
        var action = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        try
        {
            // WinTrustData holds only a pointer to the file info, so the struct is marshalled into
            // its own CoTaskMem block. The pointer is stored in trustData, which lets the finally
            // block free it.
            var infoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf<WinTrustFileInfo>());
            Marshal.StructureToPtr(fileInfo, infoPtr, false);
            trustData.FileInfo = infoPtr;

            var status = WinVerifyTrust(nint.Zero, ref action, ref trustData);
            // The signed result is reinterpreted as uint so that codes print as eight hex digits.
            // Any nonzero value counts as a rejection.
            var uintStatus = unchecked((uint)status);
            if (uintStatus != 0)
            {
                UpdateService.Diagnostics(
                    $"WinVerifyTrust failed for {filePath} with status 0x{uintStatus:X8}.");
                reason = $"Windows Authenticode rejected it (status 0x{uintStatus:X8}).";
                return false;
            }

            // Reads signer 0 (not a countersigner) from the state left in trustData.StateData. A
            // zero provider short-circuits to a zero signer, so both cases reach the same failure
            // branch.
            var provider = WTHelperProvDataFromStateData(trustData.StateData);
            var signer = provider == nint.Zero
                ? nint.Zero
                : WTHelperGetProvSignerFromChain(provider, 0, false, 0);
            if (signer == nint.Zero)
            {
                UpdateService.Diagnostics("Could not read update signer from trust state.");
                reason = "Windows could not read the update signer.";
                return false;
            }

            // The certificate count and the array pointer must both be set before the first entry
            // is dereferenced.
            var signerPrefix = Marshal.PtrToStructure<ProviderSignerPrefix>(signer);
            if (signerPrefix.CertificateCount == 0 || signerPrefix.Certificates == nint.Zero)
            {
                UpdateService.Diagnostics("Update signer certificate chain is empty.");
                reason = "The update signer certificate chain is empty.";
                return false;
            }
            // Only the first certificate entry is used as the signer certificate. A missing
            // context pointer leaves contextPrefix zeroed, and the length check below then rejects
            // it.
            var certPrefix = Marshal.PtrToStructure<ProviderCertificatePrefix>(signerPrefix.Certificates);
            var contextPrefix = certPrefix.CertificateContext == nint.Zero
                ? default
                : Marshal.PtrToStructure<CertificateContextPrefix>(certPrefix.CertificateContext);
            // The native length is capped at 65535, and anything under 256 bytes is refused. For
            // example, EncodedLength 1400 copies 1400 bytes, 70000 copies 65535, and 100 fails. A
            // value above int.MaxValue casts to a negative int and also fails.
            var len = Math.Min((int)contextPrefix.EncodedLength, 65535);
            if (len < 256 || contextPrefix.EncodedCertificate == nint.Zero)
            {
                UpdateService.Diagnostics(
                    $"Invalid signer certificate length (EncodedLength={contextPrefix.EncodedLength}, clamped={len}).");
                reason = "The update signer certificate chain is malformed.";
                return false;
            }

            var encoded = new byte[len];
            Marshal.Copy(contextPrefix.EncodedCertificate, encoded, 0, len);
            using var cert = X509CertificateLoader.LoadCertificate(encoded);
            // This passes when any enhanced key usage extension lists the code-signing OID. A
            // certificate with no such extension fails.
            var codeSigning = cert.Extensions.OfType<X509EnhancedKeyUsageExtension>()
                .Any(extension => extension.EnhancedKeyUsages.Cast<Oid>().Any(oid => oid.Value == "1.3.6.1.5.5.7.3.3"));
            if (!codeSigning)
            {
                UpdateService.Diagnostics("Update signer certificate is not valid for code signing.");
                reason = "The update signer certificate is not valid for code signing.";
                return false;
            }

            using var chain = new X509Chain();
            // Online revocation lets the chain build fetch revocation data over the network. Build
            // returns false when the default policy reports any chain status problem.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            if (!chain.Build(cert))
            {
                UpdateService.Diagnostics("Update signer chain is not trusted for code signing.");
                reason = "The update signer chain is not trusted for code signing.";
                return false;
            }

            var signerSubject = cert.Subject;
            // The comparison is ordinal on the full subject distinguished name, so case, spacing
            // and RDN order must match UpdateService.TrustedWindowsPublisher exactly.
            if (!string.Equals(signerSubject, expected, StringComparison.Ordinal))
            {
                UpdateService.Diagnostics($"Update signer rejected: {signerSubject}");
                reason = $"The update is not signed by {expected}.";
                return false;
            }
            // Hashes the DER-encoded SubjectPublicKeyInfo with SHA-256. Convert.ToHexString gives
            // 64 uppercase hex characters, and the case-insensitive compare accepts the pin in
            // either case.
            if (!Convert.ToHexString(SHA256.HashData(cert.PublicKey.ExportSubjectPublicKeyInfo()))
                .Equals(publisherSpkiSha256, StringComparison.OrdinalIgnoreCase))
            {
                UpdateService.Diagnostics($"Update signer key is not the pinned one: {signerSubject}");
                reason = "The update is not signed with the publisher's pinned key.";
                return false;
            }

            UpdateService.Diagnostics($"Update signer accepted: {signerSubject}");
            reason = "";
            return true;
        }
        finally
        {
            // This runs on every path once the try has started, exceptions included. It makes a
            // second WinVerifyTrust call with StateAction set to 2 on the same trustData, which
            // still carries the StateData from the first call, and then frees both CoTaskMem
            // blocks.
            trustData.StateAction = 2;
            WinVerifyTrust(nint.Zero, ref action, ref trustData);
            if (trustData.FileInfo != nint.Zero)
                Marshal.FreeCoTaskMem(trustData.FileInfo);
            if (fileInfo.FilePath != nint.Zero)
                Marshal.FreeCoTaskMem(fileInfo.FilePath);
        }
    }

    [DllImport("wintrust.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int WinVerifyTrust(nint window, ref Guid action, ref WinTrustData data);

    [DllImport("wintrust.dll", ExactSpelling = true)]
    private static extern nint WTHelperProvDataFromStateData(nint stateData);

    [DllImport("wintrust.dll", ExactSpelling = true)]
    private static extern nint WTHelperGetProvSignerFromChain(
        nint providerData,
        uint signerIndex,
        [MarshalAs(UnmanagedType.Bool)] bool counterSigner,
        uint counterSignerIndex);

    /// <summary>
    /// Field order must follow the native structure, because Size comes from Marshal.SizeOf and the
    /// native side reads fields by offset. Sequential layout pads before pointer-sized fields the
    /// same way native code does.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustData
    {
        public uint Size;
        public nint PolicyCallbackData;
        public nint SipClientData;
        public uint UiChoice;
        public uint RevocationChecks;
        public uint UnionChoice;
        public nint FileInfo;
        public uint StateAction;
        public nint StateData;
        public nint UrlReference;
        public uint ProviderFlags;
        public uint UiContext;
        public nint SignatureSettings;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustFileInfo
    {
        public uint Size;
        public nint FilePath;
        public nint FileHandle;
        public nint KnownSubject;
    }

    /// <summary>
    /// The Prefix structs declare only the leading fields of larger native records. Their sizes
    /// differ from the native ones, so they are only read through PtrToStructure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct ProviderSignerPrefix
    {
        public uint Size;
        /// <summary>
        /// FILETIME keeps CertificateCount and Certificates at their native offsets.
        /// </summary>
        public FILETIME VerifiedAsOf;
        public uint CertificateCount;
        public nint Certificates;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct ProviderCertificatePrefix
    {
        public uint Size;
        public nint CertificateContext;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct CertificateContextPrefix
    {
        public uint EncodingType;
        public nint EncodedCertificate;
        public uint EncodedLength;
    }
}
