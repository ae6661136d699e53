namespace Shared.Vpn;

/// <summary>
/// The error the TLS shim reports for a failed connect.
/// </summary>
public struct VpnDriverError
{
    public VpnErrorCode VpnErrorCode { get; set; }

    public string ToLogString()
    {
        return $"{VpnErrorCode} ({(int)VpnErrorCode})";
    }
}
