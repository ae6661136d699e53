/*
 * Renews an expired sign-in token through a provider handler, with only one renewal prompt at a
 * time. ConsumeAsync keeps the consumable's Done callback and the renewal action. ProcessAsync
 * stores a new password or PIN on the provider and calls Done, or starts an external sign-in whose
 * callback calls Done. TokenRenewalResultAsync then receives the outcome: success shows the check
 * and clears the state, while an error asks again on the same prompt.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Tokens;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.UserAction;

public class RenewTokenHandler : UserActionLifeCycleHandler
{
    private ProviderHandler _providerHandler;
    private Action _done;
    private RenewUserAction _renewUserAction;

    public RenewTokenHandler(UserActionLifeCycleLogic logic) : base(logic)
    {
    }

    public override async Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        // While a renewal prompt exists, further renewal consumables are ignored and their Done
        // callbacks are never kept.
        if (consumable is not TokenRenewalConsumable renewTokenAction || _renewUserAction != null) return;

        _done = renewTokenAction.Done;
        // _done is stored before the handler check, so it stays set even when no handler is
        // created.
        _providerHandler = Logic.CreateProviderHandler(Guid.Empty);

        if (_providerHandler is null) return;

        _renewUserAction = _providerHandler.CreateRenewAction();
        await RequestActionAsync(_renewUserAction, props).ConfigureAwait(false);

        // Providers that sign in automatically have the prompt submitted at once, without waiting
        // for the user.
        if (_providerHandler is IAutoAuth { AutoAuth: true })
        {
            await _renewUserAction.SubmitAsync().ConfigureAwait(false);
        }
    }

    public override async Task ProcessAsync(IUserAction action)
    {
        if (action is not RenewUserAction) return;

        switch (action)
        {
            case RenewCredentialsAction renewCredentialsAction:
                // Only the password changes; the stored username is kept.
                if (_providerHandler.Provider is CredentialProvider credentialProvider)
                {
                    credentialProvider.Credentials = new Credentials(
                        credentialProvider.Credentials.Username,
                        renewCredentialsAction.Password
                    );
                }

                break;
            case RenewCertificatePinAction renewCertificatePinAction:
                if (_providerHandler.Provider is CertificateProvider certificateProvider)
                {
                    certificateProvider.RenewalPin = renewCertificatePinAction.Pin.ToSecureString();
                }

                break;
            // External sign-ins return early because Done is called from the renewal callback, not
            // at the end of this method.
            case RenewSamlTokenAction:
            case RenewOidcTokenAction:
                await HandleExternalAsync(action).ConfigureAwait(false);
                return;
        }

        // The outcome of the renewal arrives later through TokenRenewalResultAsync.
        _done();
    }

    private async Task HandleExternalAsync(IUserAction action)
    {
        await _providerHandler.RenewTokenAsync(async () =>
        {
            _providerHandler?.CleanUp();
            // Shows the prompt as in progress until the renewal result comes in.
            await Logic.RequestNewInputAsync(_renewUserAction, inProgress: true).ConfigureAwait(false);
            _done();
        }).ConfigureAwait(false);

        // Sends the prompt again once RenewTokenAsync has returned.
        await Logic.RequestNewInputAsync(action).ConfigureAwait(false);
    }

    public async Task TokenRenewalResultAsync(ErrorMessage errorMessage)
    {
        if (_renewUserAction == null) return;

        // A null error message means the renewal succeeded.
        if (errorMessage is null)
        {
            await ShowSuccessfulFeedbackAsync(_renewUserAction).ConfigureAwait(false);
            _renewUserAction = null;
            _done = null;
            CleanUpProviderHandler();
        }
        else
        {
            // State is kept on failure, so the user can answer the same prompt again.
            _renewUserAction.ErrorMessage = errorMessage;
            await Logic.RequestNewInputAsync(_renewUserAction).ConfigureAwait(false);
        }
    }

    public void CleanUpProviderHandler()
    {
        _providerHandler?.CleanUp();
        _providerHandler = null;
    }
}
