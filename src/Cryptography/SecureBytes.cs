namespace Shared.Cryptography;

public class SecureBytes : IDisposable
{
    public SecureBytes(byte[] bytes)
    {
    }

    public static SecureBytes Empty { get; }
    public int Length { get; }

    public SecureBytes Clone()
    {
        throw new NotImplementedException();
    }

    public void Dispose()
    {
        throw new NotImplementedException();
    }
}
