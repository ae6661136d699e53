/*
 * Lets a caller poll a pending gateway request, then read its outcome.
 */
namespace Shared.Client.Logic.Components.ControlChannel.Interfaces;

public interface IControlChannelRequestHandler
{
    bool ResultCollected();
    bool GetResult();
}
