/*
 * Signs and checks update metadata and publisher requests with ECDSA over SHA-256. Verification
 * uses the embedded public key, and signing uses a private key loaded from disk. Each signed
 * payload comes from a Canonical* method that normalizes its fields and joins them with newlines
 * into UTF-8 bytes, so signer and verifier must build byte-identical text from the same inputs.
 * Metadata has a legacy layout and a layout with an updateType line, and the typed verifier falls
 * back to the legacy layout only for the default preference. The hex SHA-256 helpers and the
 * fixed-time hex comparison support checking file and body hashes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace pl.elmetix.eViewCore
{
    public static class UpdateIntegrity
    {
        /// <summary>
        /// Verifiers import this SubjectPublicKeyInfo afresh on every call; it must pair with the
        /// key from LoadPrivateSigningKey or every verification returns false.
        /// </summary>
        public const string PublicKeySpkiBase64 =
            "MFkwEwYHKoZIzj0CAQYIKoZIzj0" +
            "DAQcDQgAE7pXXMDkrcQfO3XQu5p4q0m6YOHLetvNANja+z0fvr6G+ilEbpjqzb+7EMm0nCm8o9AF6bsK2msOb4Ve8uAK7zw==";

        public const string PublisherTimestampHeaderName = "X-EView-Publisher-Timestamp";
        public const string PublisherNonceHeaderName = "X-EView-Publisher-Nonce";
        public const string PublisherBodySha256HeaderName = "X-EView-Publisher-Body-Sha256";
        public const string PublisherSignatureHeaderName = "X-EView-Publisher-Signature";

        public static string Sha256Hex(ReadOnlySpan<byte> data)
        {
            // Lowercase hex matches the lowercased sha256 field in the canonical layouts; 32 hash
            // bytes give 64 characters.
            return Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();
        }

        public static string Sha256HexFile(string path)
        {
            using FileStream fs = File.OpenRead(path);
            // Hashes the stream incrementally, so a large file is not loaded into memory; the file
            // stays open only for this call.
            return Convert.ToHexString(SHA256.HashData(fs)).ToLowerInvariant();
        }

        /// <summary>
        /// Legacy layout with six lines in fixed order. For example (" stable ", "app", "f.zip",
        /// "1.2", 42, "AB") gives "stable\napp\nf.zip\n1.2\n42\nab". Because line breaks are
        /// stripped from fields, the line count stays fixed and one field cannot spill into the
        /// next.
        /// </summary>
        public static byte[] CanonicalMetadata(
            string channel,
            string appKind,
            string fileName,
            string version,
            long sizeBytes,
            string sha256)
        {
            string canonical = string.Join("\n", new[]
            {
                Normalize(channel),
                Normalize(appKind),
                Normalize(fileName),
                Normalize(version),
                sizeBytes.ToString(CultureInfo.InvariantCulture),
                Normalize(sha256).ToLowerInvariant()
            });

            return Encoding.UTF8.GetBytes(canonical);
        }

        /// <summary>
        /// Typed layout puts "updateType=N" as the second line, with N taken after
        /// eViewUpdatePreference.Normalize, for seven lines in all; a signature made for one
        /// normalized type does not match the bytes built for a different one.
        /// </summary>
        public static byte[] CanonicalMetadata(
            string channel,
            int updateType,
            string appKind,
            string fileName,
            string version,
            long sizeBytes,
            string sha256)
        {
            string canonical = string.Join("\n", new[]
            {
                Normalize(channel),
                "updateType=" + eViewUpdatePreference.Normalize(updateType).ToString(CultureInfo.InvariantCulture),
                Normalize(appKind),
                Normalize(fileName),
                Normalize(version),
                sizeBytes.ToString(CultureInfo.InvariantCulture),
                Normalize(sha256).ToLowerInvariant()
            });

            return Encoding.UTF8.GetBytes(canonical);
        }

        /// <summary>
        /// Checks only the legacy layout. Null signature text becomes empty; malformed base64, a
        /// key import failure or any other exception yields false instead of throwing.
        /// </summary>
        public static bool VerifySignatureBase64(
            string signatureBase64,
            string channel,
            string appKind,
            string fileName,
            string version,
            long sizeBytes,
            string sha256)
        {
            try
            {
                byte[] signature = Convert.FromBase64String((signatureBase64 ?? "").Trim());
                byte[] spki = Convert.FromBase64String(PublicKeySpkiBase64);

                using ECDsa ecdsa = ECDsa.Create();
                ecdsa.ImportSubjectPublicKeyInfo(spki, out _);

                byte[] canonical = CanonicalMetadata(
                    channel,
                    appKind,
                    fileName,
                    version,
                    sizeBytes,
                    sha256);

                // P1363 means raw fixed-length r||s concatenation, not DER, so signatures must
                // come from SignMetadataBase64 or another signer using the same format.
                return ecdsa.VerifyData(
                    canonical,
                    signature,
                    HashAlgorithmName.SHA256,
                    DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
            }
            catch
            {
                return false;
            }
        }

        public static bool VerifySignatureBase64(
            string signatureBase64,
            string channel,
            int updateType,
            string appKind,
            string fileName,
            string version,
            long sizeBytes,
            string sha256)
        {
            // Normalized before the try, so the typed canonical and the fallback test below both
            // see the same value.
            updateType = eViewUpdatePreference.Normalize(updateType);

            try
            {
                byte[] signature = Convert.FromBase64String((signatureBase64 ?? "").Trim());
                byte[] spki = Convert.FromBase64String(PublicKeySpkiBase64);

                using ECDsa ecdsa = ECDsa.Create();
                ecdsa.ImportSubjectPublicKeyInfo(spki, out _);

                byte[] canonical = CanonicalMetadata(
                    channel,
                    updateType,
                    appKind,
                    fileName,
                    version,
                    sizeBytes,
                    sha256);

                // The typed layout is tried first, and a match ends verification.
                if (ecdsa.VerifyData(
                    canonical,
                    signature,
                    HashAlgorithmName.SHA256,
                    DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
                {
                    return true;
                }

                // Backward-compatible path: legacy metadata has
                // no updateType. Keep only for the default preference.
                if (updateType == eViewUpdatePreference.Default)
                {
                    // Reuses the already imported key; this mirrors SignMetadataBase64, which
                    // emits the legacy layout for the default type.
                    byte[] legacyCanonical = CanonicalMetadata(
                        channel,
                        appKind,
                        fileName,
                        version,
                        sizeBytes,
                        sha256);

                    return ecdsa.VerifyData(
                        legacyCanonical,
                        signature,
                        HashAlgorithmName.SHA256,
                        DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
                }

                // A non-default type with no typed match is rejected without trying the legacy
                // layout.
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The caller keeps ownership of privateKey; it is neither disposed nor stored here.
        /// </summary>
        public static string SignMetadataBase64(
            ECDsa privateKey,
            string channel,
            string appKind,
            string fileName,
            string version,
            long sizeBytes,
            string sha256)
        {
            ArgumentNullException.ThrowIfNull(privateKey);

            byte[] canonical = CanonicalMetadata(
                channel,
                appKind,
                fileName,
                version,
                sizeBytes,
                sha256);

            return Convert.ToBase64String(privateKey.SignData(
                canonical,
                HashAlgorithmName.SHA256,
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
        }

        public static string SignMetadataBase64(
            ECDsa privateKey,
            string channel,
            int updateType,
            string appKind,
            string fileName,
            string version,
            long sizeBytes,
            string sha256)
        {
            ArgumentNullException.ThrowIfNull(privateKey);

            updateType = eViewUpdatePreference.Normalize(updateType);

            // Default-type metadata is signed in the legacy layout, so the typed verifier accepts
            // it only through its fallback, and the legacy VerifySignatureBase64 overload accepts
            // it too.
            if (updateType == eViewUpdatePreference.Default)
            {
                return SignMetadataBase64(
                    privateKey,
                    channel,
                    appKind,
                    fileName,
                    version,
                    sizeBytes,
                    sha256);
            }

            byte[] canonical = CanonicalMetadata(
                channel,
                updateType,
                appKind,
                fileName,
                version,
                sizeBytes,
                sha256);

            return Convert.ToBase64String(privateKey.SignData(
                canonical,
                HashAlgorithmName.SHA256,
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
        }

        /// <summary>
        /// Five lines: the uppercased method, the path with a leading slash, the decimal seconds,
        /// the lowercased nonce and the lowercased body hash. For example ("post", "api/u?x=1",
        /// 1700, "AB", "CD") gives "POST\n/api/u?x=1\n1700\nab\ncd". Case folding lets values that
        /// differ only in case produce the same signed bytes.
        /// </summary>
        public static byte[] CanonicalPublisherRequest(
            string method,
            string pathAndQuery,
            long unixSeconds,
            string nonce,
            string bodySha256)
        {
            string canonical = string.Join("\n", new[]
            {
                Normalize(method).ToUpperInvariant(),
                NormalizePathAndQuery(pathAndQuery),
                unixSeconds.ToString(CultureInfo.InvariantCulture),
                Normalize(nonce).ToLowerInvariant(),
                Normalize(bodySha256).ToLowerInvariant()
            });

            return Encoding.UTF8.GetBytes(canonical);
        }

        public static string SignPublisherRequestBase64(
            ECDsa privateKey,
            string method,
            string pathAndQuery,
            long unixSeconds,
            string nonce,
            string bodySha256)
        {
            ArgumentNullException.ThrowIfNull(privateKey);

            byte[] canonical = CanonicalPublisherRequest(
                method,
                pathAndQuery,
                unixSeconds,
                nonce,
                bodySha256);

            return Convert.ToBase64String(privateKey.SignData(
                canonical,
                HashAlgorithmName.SHA256,
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
        }

        /// <summary>
        /// Checks only the signature over the canonical request; timestamp age, nonce reuse and
        /// whether bodySha256 matches the actual body are not examined by this method.
        /// </summary>
        public static bool VerifyPublisherRequestBase64(
            string signatureBase64,
            string method,
            string pathAndQuery,
            long unixSeconds,
            string nonce,
            string bodySha256)
        {
            try
            {
                byte[] signature = Convert.FromBase64String((signatureBase64 ?? "").Trim());
                byte[] spki = Convert.FromBase64String(PublicKeySpkiBase64);

                using ECDsa ecdsa = ECDsa.Create();
                ecdsa.ImportSubjectPublicKeyInfo(spki, out _);

                byte[] canonical = CanonicalPublisherRequest(
                    method,
                    pathAndQuery,
                    unixSeconds,
                    nonce,
                    bodySha256);

                return ecdsa.VerifyData(
                    canonical,
                    signature,
                    HashAlgorithmName.SHA256,
                    DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a new ECDsa that the caller must dispose. The key is read from a fixed absolute
        /// path, and a missing or blank file throws InvalidOperationException before any parsing.
        /// </summary>
        public static ECDsa LoadPrivateSigningKey()
        {
            string path = "C:\\SYS\\Projects\\eViewProject\\KEYS\\eview-update-signing-private.pem";
            if (!File.Exists(path))
            {
                throw new InvalidOperationException(
                    "Update private signing key is missing: " + path);
            }

            string pem = File.ReadAllText(path).Trim();
            if (pem.Length == 0)
            {
                throw new InvalidOperationException("Update private signing key is empty: " + path);
            }

            ECDsa ecdsa = ECDsa.Create();

            try
            {
                // Text containing BEGIN is parsed as PEM; anything else must be bare base64 of a
                // PKCS#8 private key.
                if (pem.Contains("BEGIN", StringComparison.Ordinal))
                {
                    ecdsa.ImportFromPem(pem);
                }
                else
                {
                    byte[] pkcs8 = Convert.FromBase64String(pem);
                    ecdsa.ImportPkcs8PrivateKey(pkcs8, out _);
                }

                return ecdsa;
            }
            catch
            {
                // Disposed here because the caller never receives the instance when import fails.
                ecdsa.Dispose();
                throw new InvalidOperationException("Update private signing key is not a valid ECDSA PKCS#8/PEM key.");
            }
        }

        /// <summary>
        /// Compares decoded bytes, so hex case does not matter ("AB" equals "ab"). Null counts as
        /// empty, so two empty inputs compare equal; odd-length or non-hex text returns false.
        /// </summary>
        public static bool FixedTimeEqualsHex(string expected, string actual)
        {
            try
            {
                byte[] expectedBytes = Convert.FromHexString(expected ?? "");
                byte[] actualBytes = Convert.FromHexString(actual ?? "");

                // Only the byte comparison runs in fixed time; a length mismatch returns false at
                // once.
                return expectedBytes.Length == actualBytes.Length
                    && CryptographicOperations.FixedTimeEquals(expectedBytes, actualBytes);
            }
            catch
            {
                return false;
            }
        }

        private static string NormalizePathAndQuery(string value)
        {
            string normalized = Normalize(value);
            // Null or empty input becomes "/", and "api/x" becomes "/api/x", so both spellings
            // sign the same way.
            if (normalized.Length == 0)
            {
                return "/";
            }

            return normalized.StartsWith('/') ? normalized : "/" + normalized;
        }

        /// <summary>
        /// Null becomes empty, outer whitespace is trimmed, and then every CR and LF is removed,
        /// inner ones included: "a\r\nb" becomes "ab". Inner spaces and tabs are kept.
        /// </summary>
        private static string Normalize(string value)
        {
            return (value ?? "")
                .Trim()
                .Replace("\r", "")
                .Replace("\n", "");
        }
    }
}
