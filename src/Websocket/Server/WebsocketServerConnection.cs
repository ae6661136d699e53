using Shared.Base.Stream.Interfaces;

namespace Shared.Websocket.Server;

public class WebsocketServerConnection : ITextMessageCommunication
{
    public WebsocketServerConnection(ICommunication communication, string name)
    {
    }

    public bool Start(string? authToken)
    {
        throw new NotImplementedException();
    }
}
