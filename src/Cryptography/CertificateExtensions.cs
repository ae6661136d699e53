namespace Shared.Cryptography;

public static class CertificateExtensions
{
    public static string GetSha256ThumbprintLower(this string certificate)
    {
        throw new NotImplementedException();
    }
}
