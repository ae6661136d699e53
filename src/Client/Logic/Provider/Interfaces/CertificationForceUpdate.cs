/*
 * Values are no update, the VPN certificate, or the next CA certificate.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
    public enum CertificationForceUpdate
    {
        NoUpdate,
        VpnCert,
        NextCaCert
    }
}
