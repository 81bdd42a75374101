/*
 * Hashes a license key string: its UTF-8 bytes go through MD5, and the 16-byte digest is returned
 * as a 24-character Base64 string.
 */
using HashAlgorithm = System.Security.Cryptography.HashAlgorithm;

namespace Oblatix.ManicTime.Server.Licensing;

public static class LicenseKeyHashGenerator {
    private static readonly HashAlgorithm HashAlgorithm = System.Security.Cryptography.MD5.Create();

    public static string GenerateHash(string licenseKey) {
        return System.Convert.ToBase64String(HashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(licenseKey)));
    }
}
