namespace Shared.Vpn;

public static class VpnErrorCodeExtensions
{
    public static bool IsBadClientCertificate(this VpnErrorCode code)
    {
        throw new NotImplementedException();
    }

    public static bool IsBadCACertificate(this VpnErrorCode code)
    {
        throw new NotImplementedException();
    }
}
