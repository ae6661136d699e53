/*
 * Derives from CryptographicException, so handlers for cryptographic errors also catch it.
 */
using System.Security.Cryptography;

namespace Shared.Client.Logic.Exceptions;

public class CryptographicCachedPinException : CryptographicException
{
    public CryptographicCachedPinException(string message) : base(message)
    {
    }
}
