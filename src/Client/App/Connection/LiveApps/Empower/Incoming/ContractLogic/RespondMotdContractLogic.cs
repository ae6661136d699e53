/*
 * Confirms the message of the day with the id; WithUserActionAsync is typed to
 * MessageOfTheDayAction, but the session does the confirming.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Confirms the message of the day; it is not shown again.
    /// </summary>
    public class RespondMotdContractLogic(MessageOfTheDayContract contract)
        : IncomingContractLogic<MessageOfTheDayContract>(contract)
    {
        /// <summary>
        /// The action passed in is ignored; the session is looked up again and given the id
        /// together with true, and the ! adds no runtime null check.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            WithUserActionAsync<MessageOfTheDayAction>(statusProvider, Contract.Id,
                _ => Session(statusProvider).ConfirmMessageOfTheDayAsync(Contract.Id!, true));
    }
}
