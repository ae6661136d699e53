/*
 * Base for states owned by an IStateLogic. DoTransitionAsync checks the subclass's rule and then
 * has the logic discard this state before preparing the new one; the owner assigns the new state
 * afterward.
 */
using Shared.Base.Types;

namespace Shared.Client.Logic;

public abstract class InternalState<T> : IInternalState where T : IStateLogic {
    protected readonly T Logic;

    internal InternalState(T logic) {
        Logic = logic;
    }
    
    public abstract Task ProcessAsync(Time currentTime);
    protected abstract bool IsValidTransition(IInternalState newState);

    public async Task<bool> DoTransitionAsync(IInternalState newState) {
        if (IsValidTransition(newState) == false) {
            return false;
        }
        await Logic.DiscardStateAsync(this).ConfigureAwait(false);
        await Logic.PrepareStateAsync(newState);

        return true;
    }
}
