/*
 * Checks UpdateIntegrity's canonical byte forms for update metadata and publisher requests, its
 * P-256 ECDSA signatures over SHA-256, and its hex helpers. A signature from a freshly created key
 * verifies against that key through VerifiedBy. The Verify methods still refuse it, since they
 * check only against their built-in key.
 */
using System.Security.Cryptography;
using System.Text;
using pl.elmetix.eViewCore;

namespace eViewTests;

public class UpdateIntegrityTests
{
	/// <summary>
	/// Verifies with the test's own key in the IEEE P1363 fixed-field layout, the format the
	/// signing helpers produce.
	/// </summary>
	private static bool VerifiedBy(ECDsa key, byte[] data, string signatureBase64)
	{
		return key.VerifyData(data, Convert.FromBase64String(signatureBase64), HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
	}

	[Fact]
	public void BetaMetadataIsSignedWithItsUpdateTypeAndOtherTypesInTheLegacyForm()
	{
		using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);

		// Update type 1 is Beta, so the canonical text carries an updateType=1 line.
		string beta = UpdateIntegrity.SignMetadataBase64(key, "stable", 1, "viewer", "app.exe", "2025.3.7.2", 1234, "ABCDEF");
		byte[] betaCanonical = UpdateIntegrity.CanonicalMetadata("stable", 1, "viewer", "app.exe", "2025.3.7.2", 1234, "ABCDEF");
		Assert.Contains("\nupdateType=1\n", Encoding.UTF8.GetString(betaCanonical));
		Assert.True(VerifiedBy(key, betaCanonical, beta));

		// Type 5 normalizes to Default, so the signature covers the legacy form without an
		// updateType line, the same bytes as the overload that takes no type.
		string unknown = UpdateIntegrity.SignMetadataBase64(key, "stable", 5, "viewer", "app.exe", "2025.3.7.2", 1234, "ABCDEF");
		Assert.True(VerifiedBy(key, UpdateIntegrity.CanonicalMetadata("stable", "viewer", "app.exe", "2025.3.7.2", 1234, "ABCDEF"), unknown));

		// Only the built-in public key is trusted.
		Assert.False(UpdateIntegrity.VerifySignatureBase64(beta, "stable", 1, "viewer", "app.exe", "2025.3.7.2", 1234, "ABCDEF"));
		Assert.False(UpdateIntegrity.VerifySignatureBase64(unknown, "stable", 5, "viewer", "app.exe", "2025.3.7.2", 1234, "ABCDEF"));
	}

	[Fact]
	public void CanonicalMetadataStripsLineBreaksAndLowercasesTheHash()
	{
		// Each field is trimmed, stripped of CR and LF, and joined with \n, and the hash is
		// lowercased: " stable\r\n" gives stable and "view\ner" gives viewer.
		byte[] canonical = UpdateIntegrity.CanonicalMetadata(" stable\r\n", "view\ner", "app.exe", "1.0", 42, "ABCDEF");

		Assert.Equal("stable\nviewer\napp.exe\n1.0\n42\nabcdef", Encoding.UTF8.GetString(canonical));
	}

	/// <summary>
	/// The method is uppercased, and the path gets a leading slash, so an empty path becomes /, and
	/// loses its line breaks. The nonce is trimmed and lowercased and the body lowercased, with the
	/// timestamp between path and nonce.
	/// </summary>
	[Theory]
	[InlineData("post", "api/x", " NONCE ", "ABCD", "POST\n/api/x\n1700000000\nnonce\nabcd")]
	[InlineData("get", "", "n", "", "GET\n/\n1700000000\nn\n")]
	[InlineData("put", "/a?b\r\n", "n", "ab", "PUT\n/a?b\n1700000000\nn\nab")]
	public void PublisherRequestIsNormalized(string method, string path, string nonce, string body, string expected)
	{
		byte[] canonical = UpdateIntegrity.CanonicalPublisherRequest(method, path, 1700000000, nonce, body);

		Assert.Equal(expected, Encoding.UTF8.GetString(canonical));
	}

	[Fact]
	public void PublisherRequestSignedByAnotherKeyIsRejected()
	{
		using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
		string signature = UpdateIntegrity.SignPublisherRequestBase64(key, "POST", "/api/x", 1700000000, "n", "ab");

		// post, api/x, N, AB normalize to the same bytes as the signed POST, /api/x, n, ab, so the
		// signature verifies.
		Assert.True(VerifiedBy(key, UpdateIntegrity.CanonicalPublisherRequest("post", "api/x", 1700000000, "N", "AB"), signature));
		Assert.False(UpdateIntegrity.VerifyPublisherRequestBase64(signature, "POST", "/api/x", 1700000000, "n", "ab"));
		// A signature that is not base64 gives false instead of an exception.
		Assert.False(UpdateIntegrity.VerifyPublisherRequestBase64("not base64!", "POST", "/api/x", 1700000000, "n", "ab"));
	}

	/// <summary>
	/// Both strings are hex-decoded and compared as bytes, so case does not matter; odd length,
	/// non-hex characters or unequal lengths give false.
	/// </summary>
	[Theory]
	[InlineData("ABCD", "abcd", true)]
	[InlineData("abcd", "abce", false)]
	[InlineData("abc", "abc", false)]
	[InlineData("zz", "zz", false)]
	[InlineData("ab", "abab", false)]
	public void FixedTimeEqualsHexComparesDecodedBytes(string expected, string actual, bool equal)
	{
		Assert.Equal(equal, UpdateIntegrity.FixedTimeEqualsHex(expected, actual));
	}

	[Fact]
	public void Sha256HexGivesLowercaseHex()
	{
		Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", UpdateIntegrity.Sha256Hex("abc"u8));
	}

	[Fact]
	public void LoadPrivateSigningKeyReportsAMissingKeyFile()
	{
		// No key file is present for the tests, so loading throws with this fixed text at the
		// start of the message.
		InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => UpdateIntegrity.LoadPrivateSigningKey());

		Assert.StartsWith("Update private signing key is missing: ", error.Message);
	}
}
