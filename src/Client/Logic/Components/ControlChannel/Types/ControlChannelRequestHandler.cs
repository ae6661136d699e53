using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Communication.Rpc;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class ControlChannelRequestHandler : IControlChannelRequestHandler
{
    public ControlChannelRequestHandler(string debugName)
    {
    }

    public Action<AsyncRequestResult<bool>, string> CreateRequest()
    {
        throw new NotImplementedException();
    }

    public bool ResultCollected()
    {
        throw new NotImplementedException();
    }

    public bool GetResult()
    {
        throw new NotImplementedException();
    }
}
