using Shared.Base.Types;

namespace Shared.Client.App.Configuration;

public class TimeoutSettings
{
    public static RetryTimer CreateBackoffTimeout()
    {
        throw new NotImplementedException();
    }

    public int ConnectionTimeout { get; }
    public int LogicTimeout { get; }
    public int ConnectingStatusTimeout { get; }
    public int DeviceClaimsUpdateInterval { get; }
}
