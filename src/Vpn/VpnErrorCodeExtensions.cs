/*
 * Predicates that each test a VpnErrorCode against one specific certificate failure.
 */
namespace Shared.Vpn;

public static class VpnErrorCodeExtensions
{
    public static bool IsBadClientCertificate(this VpnErrorCode code)
    {
        return code == VpnErrorCode.BadClientCertificate;
    }

    public static bool IsBadCACertificate(this VpnErrorCode code)
    {
        return code == VpnErrorCode.BadCACertificate;
    }
}
