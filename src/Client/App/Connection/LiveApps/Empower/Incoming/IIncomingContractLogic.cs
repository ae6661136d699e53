using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
    /// <summary>
    /// What one UI call does with the contract it was made with.
    /// </summary>
    public interface IIncomingContractLogic<TContract>
    {
        TContract Contract { get; }

        /// <summary>
        /// Does the call through the status provider and answers whether it was taken. A call the
        /// client cannot take now, such as an answer to a prompt that is not pending, is refused
        /// with the reason, not thrown.
        /// </summary>
        Task<ResponseContract> ResponseAsync(StatusProvider statusProvider);
    }
}
