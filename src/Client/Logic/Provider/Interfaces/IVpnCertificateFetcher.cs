/*
 * Has an RSA public key signed into a VPN certificate string.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface IVpnCertificateFetcher
    {
        string SignVpnCertificate(string rsaPublicKey);
    }
}
