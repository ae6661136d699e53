using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Shared.Cryptography;

public static class CertificateExtensions
{
    /// <summary>
    /// SHA-256 fingerprint of a PEM certificate (hash of its DER bytes), as 64 lower-case hex
    /// characters without separators. This is the form profile links carry as the CA fingerprint.
    /// </summary>
    public static string GetSha256ThumbprintLower(this string certificate)
    {
        using var x509 = X509Certificate2.CreateFromPem(certificate);
        return x509.GetCertHashString(HashAlgorithmName.SHA256).ToLowerInvariant();
    }
}
