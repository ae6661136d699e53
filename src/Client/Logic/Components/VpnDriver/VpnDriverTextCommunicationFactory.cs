using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;

namespace Shared.Client.Logic.Components.VpnDriver;

/// <summary>
/// Each site's control channel is carried over the shared driver link.
/// </summary>
public class VpnDriverTextCommunicationFactory : ITextMessageCommunicationFactory
{
    private readonly IVpnDriver _vpnDriver;

    public VpnDriverTextCommunicationFactory(IVpnDriver vpnDriver)
    {
        _vpnDriver = vpnDriver;
    }

    public ITextMessageCommunication Create(string siteId)
    {
        return new VpnDriverControlChannel(_vpnDriver, siteId);
    }
}
