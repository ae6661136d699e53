/*
 * Generates RSA key pairs and builds certificates from a signed client certificate.
 */
using Shared.Client.Types.RsaKey;

namespace Shared.Client.Logic.Provider
{
    public interface ISslProvider
    {
        RsaKeyPair GenerateKeyPair();
        string CreateCertificate(RsaKeyPair rsaKeyPair, string signedClientCertificate);
    }
}
