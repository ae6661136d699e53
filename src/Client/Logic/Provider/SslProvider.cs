/*
 * Wraps the native SSL shim to create a 4096-bit RSA key pair and to pack a signed client
 * certificate with its private key into a PKCS#12 string.
 */
using Shared.Client.Types.RsaKey;
using Shared.Ssl;
using System;
using System.Security.Cryptography;

namespace Shared.Client.Logic.Provider {
    class SslProvider : ISslProvider {
        public RsaKeyPair GenerateKeyPair() {
            // The shim returns both keys as one comma-joined string; the second part goes to
            // RsaKeyPair first, so this order must match that constructor.
            var keypair = SslWrapper.shim_rsa_keygen(4096).Split(',');
            return new RsaKeyPair(keypair[1], keypair[0]);
        }

        public string CreateCertificate(RsaKeyPair rsaKeyPair, string signedClientCertificate) {
            return SslWrapper.shim_pkcs12_create(signedClientCertificate, rsaKeyPair.PrivateKey);
        }
    }    
}
