/*
 * Holds a public key and a private key as strings, both fixed at construction.
 */
namespace Shared.Client.Types.RsaKey;

public class RsaKeyPair
{
    public RsaKeyPair(string publicKey, string privateKey)
    {
        PublicKey = publicKey;
        PrivateKey = privateKey;
    }

    public string PublicKey { get; }
    public string PrivateKey { get; }
}
