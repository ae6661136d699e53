using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Communication.Rpc;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

/// <summary>
/// Collects the outcome of one gateway request that was not awaited. The caller polls
/// ResultCollected and then reads GetResult, which throws the mapped gateway error.
/// </summary>
public class ControlChannelRequestHandler : IControlChannelRequestHandler
{
    private readonly string _debugName;
    private volatile AsyncRequestResult<bool>? _result;

    public ControlChannelRequestHandler(string debugName)
    {
        _debugName = debugName;
    }

    public Action<AsyncRequestResult<bool>, string> CreateRequest()
    {
        return (result, method) =>
        {
            if (result.Exception != null)
            {
                Log.Debug(_debugName.CreateCallerLog($"Request '{method}' failed: {result.Exception.GetType().Name} {result.Exception.Message}"));
            }
            _result = result;
        };
    }

    public bool ResultCollected()
    {
        return _result != null;
    }

    public bool GetResult()
    {
        var result = _result ?? throw new InvalidOperationException("The request has not completed.");
        if (result.Exception != null)
        {
            throw result.Exception;
        }
        return result.Result;
    }
}
