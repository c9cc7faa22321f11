/*
 * Loads the build-time update trust anchor from assembly metadata. FromAssembly reads three
 * values, builds the record and calls Validate, which checks formats and then imports the public
 * key through CreateManifestKey; a missing value or any validation failure yields null.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;

namespace Pelritor.App.Services;

/// <summary>Build-time public trust anchor.</summary>
internal sealed record UpdateTrust(
	string KeyId,
	string PublicKeySpkiBase64,
	string PublisherSpkiSha256)
{
	internal static UpdateTrust? FromAssembly(Assembly assembly)
	{
		var values = assembly.GetCustomAttributes<AssemblyMetadataAttribute>().ToArray();
		try
		{
			// SingleOrDefault throws on a duplicated key, and the catch turns that into null.
			static string? Value(string name, AssemblyMetadataAttribute[] values) =>
				values.SingleOrDefault(value => value.Key == name)?.Value;
			var keyId = Value("HexFileUpdateKeyId", values);
			var publicKey = Value("HexFileUpdatePublicKeySpkiBase64", values);
			var publisher = Value("HexFileUpdatePublisherSpkiSha256", values);
			if (keyId is null || publicKey is null || publisher is null) return null;
			var trust = new UpdateTrust(keyId, publicKey, publisher);
			trust.Validate();
			return trust;
		}
		catch (Exception ex) when (ex is InvalidOperationException
			or ArgumentException or CryptographicException or FormatException)
		{
			return null;
		}
	}

	internal void Validate()
	{
		// Key id must be 1 to 64 ASCII letters, digits, hyphens or underscores; the publisher hash
		// must be 64 hex digits.
		if (KeyId.Length is < 1 or > 64 || KeyId.Any(c => !char.IsAsciiLetterOrDigit(c)
			&& c is not '-' and not '_') || PublisherSpkiSha256.Length != 64
			|| !PublisherSpkiSha256.All(Uri.IsHexDigit))
			throw new ArgumentException("Invalid update trust anchor.");
		// The key is built only to prove it imports, then disposed at once.
		using var key = CreateManifestKey();
	}

	internal ECDsa CreateManifestKey()
	{
		if (PublicKeySpkiBase64.Length > 512) throw new ArgumentException("Invalid update public key.");
		var der = Convert.FromBase64String(PublicKeySpkiBase64);
		var key = ECDsa.Create();
		try
		{
			key.ImportSubjectPublicKeyInfo(der, out var consumed);
			// Trailing bytes after the SPKI structure fail the consumed-length check.
			if (consumed != der.Length || key.KeySize != 256 || key.ExportParameters(
				false).Curve.Oid.Value != "1.2.840.10045.3.1.7")
			{
				throw new CryptographicException(
					"The update manifest requires a P-256 public key.");
			}
			// The caller owns the returned key; on failure it is disposed here before rethrowing.
			return key;
		}
		catch
		{
			key.Dispose();
			throw;
		}
	}
}

/// <summary>Fully verified release payload.</summary>
internal sealed record AuthenticatedUpdate(
	string Version,
	bool IsNewer,
	DateTimeOffset PublishedAt,
	DateTimeOffset ExpiresAt,
	string FileName,
	Uri DownloadUri,
	long Size,
	string Sha256,
	string? NotesBody);
