namespace Shared.Cryptography;

public static class Base64UrlEncoder
{
    public static string Encode(byte[] bytes)
    {
        throw new NotImplementedException();
    }
}
