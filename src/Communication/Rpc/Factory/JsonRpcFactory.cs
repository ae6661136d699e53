using Shared.Base.Stream.Interfaces;
using StreamJsonRpc;

namespace Shared.Communication.Rpc.Factory;

public static class JsonRpcFactory
{
    public static JsonRpc CreateJsonRpc(ITextMessageCommunication communication, string name, object target)
    {
        throw new NotImplementedException();
    }
}
