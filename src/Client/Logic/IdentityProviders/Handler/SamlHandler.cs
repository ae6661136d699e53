/*
 * Signs a user in with SAML through an external browser. Renewal first checks that the provider is
 * a SamlProvider with an absolute http or https redirect URL. It then starts a SamlService through
 * the external authentication handler and waits for the browser to deliver a SAML response. When
 * the response arrives, it is stored as the provider's token, doneAsync runs and the external
 * handler is cleaned up. Renewal always returns false, so success shows only through the token and
 * the doneAsync call.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Service;
using Shared.Debug;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class SamlHandler : ProviderHandler, IAutoAuth
    {
        private ExternalAuthenticationHandler _externalAuthenticationHandler;
        private bool _remedy;
        public bool AutoAuth { get; }

        public SamlHandler(SamlProvider provider, ExternalAuthenticationHandler externalAuthenticationHandler, bool autoAuth, bool remedy) : base(provider)
        {
            _externalAuthenticationHandler = externalAuthenticationHandler;
            _remedy = remedy;
            AutoAuth = autoAuth;
        }

        public override void CleanUp()
        {
            _externalAuthenticationHandler.CleanUp();
        }

        public override async Task<bool> RenewTokenAsync(Func<Task> doneAsync, Guid? liveAppInstance, bool switchUser = false,
            bool autoLoginOngoing = false)
        {
            var samlProvider = Provider as SamlProvider;
            // If the provider isn't a SamlProvider, the handler finishes at once so the caller
            // isn't left waiting.
            if (samlProvider == null)
            {
                await doneAsync().ConfigureAwait(false);
                return false;
            }
            // Relative URLs and any scheme other than http or https are rejected. The handler logs
            // and calls doneAsync without opening a browser.
            if (!Uri.TryCreate(samlProvider.RedirectUrl, UriKind.Absolute, out var redirectUrl)
                || (redirectUrl.Scheme != Uri.UriSchemeHttp && redirectUrl.Scheme != Uri.UriSchemeHttps))
            {
                Log.Error("SAML provider has redirected to a non-http string. Cancelling. Url: " + samlProvider.RedirectUrl);
                await doneAsync().ConfigureAwait(false);
                return false;
            }

            await ListenTokenAsync(samlProvider, doneAsync, liveAppInstance).ConfigureAwait(false);

            return false;
        }

        private async Task ListenTokenAsync(SamlProvider provider, Func<Task> doneAsync, Guid? liveAppInstance)
        {
            Log.Info("Starting HTTP Server to receive SAML token.");
            var service = new SamlService(AutoAuth);
            service.OnSamlTokenReceivedAsync += async token =>
            {
                Log.Info("Received SAML token. Will send it to controller.");
                // Only the SAMLResponse value is kept. It is stored before doneAsync so the
                // continuation can read it from the provider.
                provider.Token = token.SAMLResponse;
                await doneAsync().ConfigureAwait(false);
                CleanUp();
            };

            await _externalAuthenticationHandler.StartAsync(service,
                                provider.RedirectUrl, doneAsync, true, _remedy, liveAppInstance).ConfigureAwait(false);
        }

        public override IUserAction CreateEnterPasswordAction(string id, string message, RemedyProperties remedyProperties, string groupId)
        {
            return new EnterPasswordExternalAction(id, Provider.Name, message, remedyProperties, groupId);
        }

        public override RenewUserAction CreateRenewAction()
        {
            return new RenewSamlTokenAction(Provider.Name);
        }
        
        /// <summary>
        /// Reopens the browser at the provider's redirect URL. Unlike the OIDC retry, there is no
        /// per-attempt value to regenerate.
        /// </summary>
        public void Retry(SamlProvider provider, Guid? liveAppInstance)
        {
            Log.Info("Opening SAML auth URL on default browser.");
            _externalAuthenticationHandler.OpenBrowserAndNavigate(provider.RedirectUrl, true, _remedy, liveAppInstance);
        }
    }
}
