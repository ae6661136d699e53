/*
 * Wraps a JSON-RPC error; the exception message is its "code: message" text.
 */
namespace Shared.Communication.Rpc;

public class RpcException : Exception
{
    public RpcException(RpcError rpcError) : base(rpcError.ToString())
    {
        RpcError = rpcError;
    }

    public RpcError RpcError { get; }
}
