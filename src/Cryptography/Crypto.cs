using System.Security.Cryptography;
using System.Text;

namespace Shared.Cryptography;

public static class Crypto
{
    private const string AlphaNumeric = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// A string of the given length drawn uniformly from letters and digits by the system's
    /// cryptographic random generator.
    /// </summary>
    public static string GenerateAlphaNumericRandomString(int length)
    {
        return RandomNumberGenerator.GetString(AlphaNumeric, length);
    }

    /// <summary>
    /// SHA-256 of the UTF-8 text as lower-case hex.
    /// </summary>
    public static string ComputeSha256Hash(string text)
    {
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }
}
