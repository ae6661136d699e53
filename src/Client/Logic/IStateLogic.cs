/*
 * Prepares and discards an internal state, each as an asynchronous step.
 */
namespace Shared.Client.Logic;

public interface IStateLogic
{
    Task DiscardStateAsync(IInternalState internalState);
    Task PrepareStateAsync(IInternalState internalState);
}
