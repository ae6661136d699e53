using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
    /// <summary>
    /// The common shape of the contract logics: most of them find the pending action the call
    /// answers, fill it from the contract and submit it; the others reach the session's action
    /// center or the status provider. When the action or the session is missing the call is
    /// refused.
    /// </summary>
    public abstract class IncomingContractLogic<TContract>(TContract contract) : IIncomingContractLogic<TContract>
    {
        public TContract Contract { get; } = contract;

        public abstract Task<ResponseContract> ResponseAsync(StatusProvider statusProvider);

        /// <summary>
        /// The pending prompt with this id, if it is a TAction.
        /// </summary>
        protected static async Task<ResponseContract> WithUserActionAsync<TAction>(StatusProvider statusProvider,
            string? id, Func<TAction, Task> respondAsync) where TAction : class, IUserAction
        {
            if (statusProvider.GetUserActionFromId(id) is not TAction action)
            {
                return ResponseContract.Refused($"No pending action '{id}' of type {typeof(TAction).Name}.");
            }
            await respondAsync(action).ConfigureAwait(false);
            return ResponseContract.Taken();
        }

        /// <summary>
        /// Fills the prompt with this id and submits it, which hands it to its handler.
        /// </summary>
        protected static Task<ResponseContract> SubmitUserActionAsync<TAction>(StatusProvider statusProvider,
            string? id, Action<TAction>? fill = null) where TAction : class, IUserAction
        {
            return WithUserActionAsync<TAction>(statusProvider, id, action =>
            {
                fill?.Invoke(action);
                return action.SubmitAsync();
            });
        }

        /// <summary>
        /// The pending login action, if it is a TAction. There is at most one at a time.
        /// </summary>
        protected static async Task<ResponseContract> WithLoginActionAsync<TAction>(StatusProvider statusProvider,
            Func<TAction, Task> respondAsync) where TAction : class, ILoginAction
        {
            if (statusProvider.GetPendingConsumerActions().OfType<TAction>().FirstOrDefault() is not { } action)
            {
                return ResponseContract.Refused($"No pending login action of type {typeof(TAction).Name}.");
            }
            await respondAsync(action).ConfigureAwait(false);
            return ResponseContract.Taken();
        }

        protected static Task<ResponseContract> SubmitLoginActionAsync<TAction>(StatusProvider statusProvider,
            Action<TAction>? fill = null) where TAction : class, ILoginAction
        {
            return WithLoginActionAsync<TAction>(statusProvider, action =>
            {
                fill?.Invoke(action);
                return action.SubmitWithLinksAsync();
            });
        }

        /// <summary>
        /// The action center of the current session; without a session there is none.
        /// </summary>
        protected static async Task<ResponseContract> WithSessionAsync(StatusProvider statusProvider,
            Func<IActionCenterSession, Task> respondAsync)
        {
            if (statusProvider.ActionCenter is not IActionCenterSession session)
            {
                return ResponseContract.Refused("No session is active.");
            }
            await respondAsync(session).ConfigureAwait(false);
            return ResponseContract.Taken();
        }

        /// <summary>
        /// The session's action center, for a call about an action already found pending in it.
        /// </summary>
        protected static IActionCenterSession Session(StatusProvider statusProvider)
        {
            return (IActionCenterSession)statusProvider.ActionCenter;
        }

        protected static Task<ResponseContract> TakenAsync(System.Action done)
        {
            done();
            return Task.FromResult(ResponseContract.Taken());
        }
    }
}
