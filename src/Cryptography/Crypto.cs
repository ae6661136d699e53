namespace Shared.Cryptography;

public static class Crypto
{
    public static string GenerateAlphaNumericRandomBytes(int length)
    {
        throw new NotImplementedException();
    }

    public static string ComputeSha256Hash(string text)
    {
        throw new NotImplementedException();
    }
}
