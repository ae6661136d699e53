using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;

namespace Shared.Client.Logic.Components.VpnDriver;

public class VpnDriverTextCommunicationFactory : ITextMessageCommunicationFactory
{
    public VpnDriverTextCommunicationFactory(IVpnDriver vpnDriver)
    {
    }
}
