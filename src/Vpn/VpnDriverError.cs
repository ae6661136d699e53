namespace Shared.Vpn;

public struct VpnDriverError
{
    public VpnErrorCode VpnErrorCode { get; set; }

    public string ToLogString()
    {
        throw new NotImplementedException();
    }
}
