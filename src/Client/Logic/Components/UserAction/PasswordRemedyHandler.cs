/*
 * Turns a remedy request to re-enter a password into a user prompt, then checks the user's answer
 * through the shared logic. ConsumeAsync builds the prompt through a provider handler picked by
 * the remedy's provider id. ProcessAsync later sends the answered action, by its type, to
 * credential, external sign-in, certificate or certificate-PIN handling. Every path ends in
 * ValidateEnterPasswordAsync, which shows the success check or asks again with an error. Only the
 * external path keeps a provider handler in _providerHandler between calls, and
 * CleanUpProviderHandlerAsync releases it.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Resources;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.UserAction;

public class PasswordRemedyHandler : UserActionLifeCycleHandler
{
    /// <summary>
    /// Set only by the external sign-in path and released by CleanUpProviderHandlerAsync, so at
    /// most one handler is held at a time.
    /// </summary>
    private ProviderHandler _providerHandler;

    public PasswordRemedyHandler(UserActionLifeCycleLogic logic) : base(logic)
    {
    }

    public override async Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        if (consumable is not RemedyEnterPassword remedyEnterPasswordAction) return;

        // When no handler exists for the provider id, no prompt is shown at all.
        var handler = Logic.CreateProviderHandler(remedyEnterPasswordAction.RemedyProperties.ProviderId);
        if (handler is null) return;

        var passwordAction = handler.CreateEnterPasswordAction(
            remedyEnterPasswordAction.ActionIdentifier,
            remedyEnterPasswordAction.Message,
            remedyEnterPasswordAction.RemedyProperties,
            remedyEnterPasswordAction.GroupId
        );

        await RequestActionAsync(passwordAction, props).ConfigureAwait(false);
        // When the user cancels, this also releases any provider handler kept from an external
        // sign-in; the base class hook already removes the prompt itself.
        passwordAction.OnCancelAsync += CleanUpProviderHandlerAsync;
    }

    /// <summary>
    /// Calling it twice does nothing extra, because the second call finds the field null.
    /// </summary>
    public Task CleanUpProviderHandlerAsync()
    {
        _providerHandler?.CleanUp();
        _providerHandler = null;
        return Task.CompletedTask;
    }

    private async Task HandleEnterPasswordExternalResultAsync(EnterPasswordExternalAction action)
    {
        // Releases a handler left from an earlier attempt before creating a fresh one for this
        // attempt.
        await CleanUpProviderHandlerAsync().ConfigureAwait(false);
        _providerHandler = Logic.CreateProviderHandler(action.RemedyProperties.ProviderId);
        var answered = false;
        try
        {
            if (_providerHandler is not null)
            {
                // The callback reads the token from the provider, which is either SAML or OIDC,
                // and validates it.
                await _providerHandler.RenewTokenAsync(async () =>
                {
                    answered = true;
                    var samlProvider = _providerHandler?.Provider as SamlProvider;
                    var oidcProvider = _providerHandler?.Provider as OidcProvider;
                    // The error branch runs only for an OIDC provider that has no tokens; for a
                    // SAML provider the right side compares null with false, which is false.
                    if ((samlProvider?.Token is null) && oidcProvider?.HasTokens == false)
                    {
                        await CleanUpProviderHandlerAsync().ConfigureAwait(false);
                        action.ErrorMessage = new ErrorMessage(DisplayMessages.InternalError);
                        await Logic.RequestNewInputAsync(action).ConfigureAwait(false);
                        return;
                    }

                    // Stays null when the provider is neither SAML nor OIDC; the callback then
                    // releases the handler and returns without validating.
                    EnterPasswordInfo enterPasswordInfo = null;
                    if (samlProvider != null)
                    {
                        enterPasswordInfo = EnterPasswordInfo.Saml(action.RemedyProperties, samlProvider.Token);
                    }
                    else if (oidcProvider != null)
                    {
                        enterPasswordInfo = EnterPasswordInfo.Oidc(action.RemedyProperties, oidcProvider.IdToken);
                    }

                    // The token is already copied into enterPasswordInfo, so the handler can be
                    // released before validation runs.
                    await CleanUpProviderHandlerAsync().ConfigureAwait(false);
                    if (enterPasswordInfo is null) return;

                    // Shows the prompt as in progress while validation runs.
                    await Logic.RequestNewInputAsync(action, inProgress: true).ConfigureAwait(false);

                    await ValidateEnterPasswordAsync(action, enterPasswordInfo).ConfigureAwait(false);
                }).ConfigureAwait(false);
            }
        }
        catch (ErrorMessageException exception)
        {
            // Only ErrorMessageException is caught here; its user-facing message goes on the
            // prompt, and any other exception reaches the caller.
            Log.Warn($"SAML token renewal failed '{exception.Message}'");
            action.ErrorMessage = exception.ErrorMessage;
            answered = false;
        }

        // Runs after renewal returns or fails with ErrorMessageException, unless the callback has
        // already sent the prompt with its outcome.
        if (!answered)
        {
            await Logic.RequestNewInputAsync(action).ConfigureAwait(false);
        }
    }

    private async Task HandleEnterPasswordCredentialResultAsync(EnterPasswordCredentialsAction credentialsAction)
    {
        var enterPasswordInfo = EnterPasswordInfo.Credentials(
            credentialsAction.RemedyProperties,
            credentialsAction.Password
        );

        await ValidateEnterPasswordAsync(credentialsAction, enterPasswordInfo).ConfigureAwait(false);
    }

    private async Task HandleEnterPasswordCertificateResultAsync(
        EnterPasswordCertificateAction certificationAction
    )
    {
        try
        {
            // Building the signing function and validating both run inside the try, so a
            // CryptographicException from either becomes an error on the prompt instead of ending
            // processing.
            var enterPasswordInfo = EnterPasswordInfo.Certificate(
                certificationAction.RemedyProperties,
                certificationAction.CreateSignedDataFunction()
            );

            await ValidateEnterPasswordAsync(certificationAction, enterPasswordInfo).ConfigureAwait(false);
        }
        catch (CryptographicCachedPinException ex)
        {
            // A cached-PIN failure shows the fixed invalid-PIN text instead of the exception's own
            // message and asks for input again.
            Log.Info($"Failed to authenticate using PIN with reason '{ex.Message}'");
            certificationAction.ErrorMessage = new ErrorMessage(DisplayMessages.InvalidCertificatePinError);
            await Logic.RequestNewInputAsync(certificationAction).ConfigureAwait(false);
        }
        catch (CryptographicException exception)
        {
            // Any other cryptographic failure shows the exception message as it is and asks again.
            certificationAction.ErrorMessage = new ErrorMessage(exception.Message);
            await Logic.RequestNewInputAsync(certificationAction).ConfigureAwait(false);
        }
    }

    private async Task HandleEnterPasswordCertificatePinResultAsync(
        EnterPasswordCertificatePinAction certificationAction
    )
    {
        try
        {
            // Same flow as the certificate case, except that signing uses the PIN the user typed.
            var enterPasswordInfo = EnterPasswordInfo.Certificate(
                certificationAction.RemedyProperties,
                certificationAction.CreateSignedDataFunction(certificationAction.Pin)
            );

            await ValidateEnterPasswordAsync(certificationAction, enterPasswordInfo).ConfigureAwait(false);
        }
        catch (CryptographicCachedPinException ex)
        {
            Log.Info($"Failed to authenticate using PIN with reason '{ex.Message}'");
            certificationAction.ErrorMessage = new ErrorMessage(DisplayMessages.InvalidCertificatePinError);
            await Logic.RequestNewInputAsync(certificationAction).ConfigureAwait(false);
        }
        catch (CryptographicException exception)
        {
            certificationAction.ErrorMessage = new ErrorMessage(exception.Message);
            await Logic.RequestNewInputAsync(certificationAction).ConfigureAwait(false);
        }
    }

    private async Task ValidateEnterPasswordAsync(
        IUserAction enterPasswordAction,
        EnterPasswordInfo enterPasswordInfo
    )
    {
        // On failure, errorMessage carries the error message to show on the prompt.
        if (Logic.ValidateEnterPassword(enterPasswordInfo, out var errorMessage))
        {
            await ShowSuccessfulFeedbackAsync(enterPasswordAction).ConfigureAwait(false);
        }
        else
        {
            // The same prompt is sent again with the error, so the user can retry.
            enterPasswordAction.ErrorMessage = errorMessage;
            await Logic.RequestNewInputAsync(enterPasswordAction).ConfigureAwait(false);
        }
    }

    public override async Task ProcessAsync(IUserAction action)
    {
        // These are separate if statements, so the handler for every matching type runs, in this
        // order.
        if (action is EnterPasswordCredentialsAction credentialsAction)
        {
            await HandleEnterPasswordCredentialResultAsync(credentialsAction).ConfigureAwait(false);
        }

        if (action is EnterPasswordExternalAction externalAction)
        {
            await HandleEnterPasswordExternalResultAsync(externalAction).ConfigureAwait(false);
        }

        if (action is EnterPasswordCertificateAction certificateAction)
        {
            await HandleEnterPasswordCertificateResultAsync(certificateAction).ConfigureAwait(false);
        }

        if (action is EnterPasswordCertificatePinAction certificatePinAction)
        {
            await HandleEnterPasswordCertificatePinResultAsync(certificatePinAction).ConfigureAwait(false);
        }
    }
}
