using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Resources;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Chooses the language of the client's messages from the locale; the answer is the language
    /// used, English when there is none for the locale.
    /// </summary>
    public class SetLocaleContractLogic(SetLocaleContract contract)
        : IncomingContractLogic<SetLocaleContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider)
        {
            if (string.IsNullOrEmpty(Contract.Locale))
            {
                return Task.FromResult(ResponseContract.Refused("No locale given."));
            }
            statusProvider.SetLocale(Contract.Locale);
            return Task.FromResult(ResponseContract.Taken(I18NHelper.CurrentLanguage));
        }
    }
}
