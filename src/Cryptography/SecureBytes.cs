using System.Security.Cryptography;

namespace Shared.Cryptography;

/// <summary>
/// Secret bytes (a password as UTF-8) held in an own copy that is zeroed on Dispose.
/// </summary>
public class SecureBytes : IDisposable
{
    private readonly byte[] _bytes;

    public SecureBytes(byte[] bytes)
    {
        _bytes = (byte[])bytes.Clone();
    }

    public static SecureBytes Empty { get; } = new(Array.Empty<byte>());

    public int Length => _bytes.Length;

    /// <summary>
    /// The secret itself; only code that must send it reads this.
    /// </summary>
    internal ReadOnlySpan<byte> Bytes => _bytes;

    public SecureBytes Clone()
    {
        return new SecureBytes(_bytes);
    }

    public void Dispose()
    {
        CryptographicOperations.ZeroMemory(_bytes);
    }
}
