using System.Buffers.Text;

namespace Shared.Cryptography;

/// <summary>
/// Base64 with the URL alphabet ('-', '_') and no padding, as used in JWTs and the OIDC PKCE
/// code challenge.
/// </summary>
public static class Base64UrlEncoder
{
    public static string Encode(byte[] bytes)
    {
        return Base64Url.EncodeToString(bytes);
    }
}
