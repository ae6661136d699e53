using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Factory;

public class ControlChannelFactory : IControlChannelFactory
{
    public ControlChannelFactory(int apiVersion, string siteId, string gatewayName, string debugName, ITextMessageCommunicationFactory communicationFactory, IRemedyConsumer remedyConsumer, ISiteStatusProvider siteStatusProvider, ITokenProvider tokenProvider, ClientAppSource clientAppSource, LogPackageHandler logPackageHandler)
    {
    }

    public IControlChannelClient CreateControlChannelClient(IGatewayLogic gatewayLogic)
    {
        throw new NotImplementedException();
    }

    public void CleanUp()
    {
        throw new NotImplementedException();
    }
}
