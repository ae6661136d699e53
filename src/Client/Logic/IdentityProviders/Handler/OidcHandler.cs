/*
 * Signs a user in with OpenID Connect for one provider. It first tries to renew tokens by posting
 * the stored refresh token to the provider's token URL. When that is skipped or fails, it falls
 * back to an interactive authorization-code flow with PKCE. In that flow a code verifier is kept
 * in a field, and its SHA-256 challenge goes into the authorize URL opened in a browser. An
 * OidcService then receives the code at the redirect URL, and the code is exchanged with the
 * verifier for tokens. Every token response updates the provider's tokens and, when possible,
 * persists the refresh token with the username in secure storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Shared.Client.App.Configuration;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Service;
using Shared.Client.Tokens;
using Shared.Client.Tokens.Contracts;
using Shared.Cryptography;
using Shared.Debug;
using Shared.Utility;
using Shared.Utility.Json;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class OidcHandler : ProviderHandler, IAutoAuth
    {
        private readonly ExternalAuthenticationHandler _externalAuthenticationHandler;
        private readonly ISecureStorage _secureStorage;
        private readonly OidcProvider _oidcProvider;
        private readonly string _browserOrigin;
        private readonly bool _remedy;
        private readonly string _redirectUrl;
        private string _codeVerifier;
        /// <summary>
        /// Sent unchanged as the state parameter on every authorize request.
        /// </summary>
        private const string State = "client";

        /// <summary>
        /// One static client serves all handler instances and every token and refresh request.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public bool AutoAuth { get; }

        public OidcHandler(OidcProvider provider,
            ExternalAuthenticationHandler externalAuthenticationHandler,
            ISecureStorage secureStorage,
            ISettingsManager settingsManager,
            bool autoAuth, bool remedy, string browserHost) : base(provider)
        {
            _externalAuthenticationHandler = externalAuthenticationHandler;
            _secureStorage = secureStorage;
            _oidcProvider = provider;
            AutoAuth = autoAuth;
            _remedy = remedy;
            // When a browser host is given, its https origin is used both as the Origin header on
            // token requests and as the base of the redirect URL.
            if (!string.IsNullOrEmpty(browserHost))
            {
                _browserOrigin = "https://" + browserHost;
            }

            // The Safari setting takes precedence and selects a custom-scheme redirect. Without
            // it, the local listener URL plus "oidc" is used when there is no browser origin, and
            // the origin plus "/oidc" otherwise. The authorize and token requests both read this
            // one value, so they always match.
            if (settingsManager != null && settingsManager.UseSafariForAuthentication)
            {
                _redirectUrl = "evsatix://oidc";
            }
            else if (string.IsNullOrEmpty(_browserOrigin))
            {
                _redirectUrl = AuthenticationService.ListenerUrl + "oidc";
            }
            else
            {
                _redirectUrl = _browserOrigin + "/oidc";
            }
        }

        public override void CleanUp()
        {
            _externalAuthenticationHandler.CleanUp();
        }

        public override async Task<bool> RenewUsingRefreshTokenOnlyAsync()
        {
            // Without a stored refresh token, this returns false at once and makes no network
            // call.
            if (string.IsNullOrEmpty(_oidcProvider.RefreshToken))
            {
                return false;
            }

            try
            {
                var response = await PostBackChannelTokenRefreshAsync()
                    .ConfigureAwait(false);
                HandleTokenResponse(response);
                return true;
            }
            catch (IOErrorMessageException ex)
            {
                Log.Warn(ex.Message);
                // A connection failure is rethrown with a generic display message. The throw skips
                // the removal below, so the refresh token is kept for a later attempt.
                throw new IOErrorMessageException(Resources.DisplayMessages.CouldNotEstablishConnection);
            }
            catch (OidcException ex)
            {
                Log.Warn(ex.Message);
            }

            // Reached only after an OidcException, meaning the provider rejected the refresh. The
            // token is deleted from storage and memory so the next renewal goes interactive.
            _secureStorage.RemoveOidcRefreshToken(_oidcProvider.Name);
            _oidcProvider.RefreshToken = null;
            return false;
        }

        public override async Task<bool> RenewTokenAsync(Func<Task> doneAsync, Guid? liveAppInstance, bool switchUser = false,
            bool autoLoginOngoing = false)
        {
            try
            {
                // In remedy mode the refresh-token path is skipped and the browser flow always
                // runs.
                if (!_remedy)
                {
                    var success = await RenewUsingRefreshTokenOnlyAsync().ConfigureAwait(false);
                    if (success) return true;
                }
            }
            catch (IOErrorMessageException)
            {
                // During auto-login a connection failure propagates instead of opening the
                // browser. Otherwise it falls through to the interactive flow.
                if (autoLoginOngoing) throw;
            }

            await ListenTokenAsync(doneAsync, switchUser, liveAppInstance).ConfigureAwait(false);
            // Returns true only when the refresh token alone succeeded. The interactive path
            // always returns false, and its completion is signalled later through doneAsync.
            return false;
        }

        private void HandleTokenResponse(OidcResponseContract response)
        {
            // The ID and access tokens are always overwritten, even with null values from the
            // response.
            _oidcProvider.IdToken = response.IdToken;
            _oidcProvider.AccessToken = response.AccessToken;

            // A response without a refresh token leaves the previous one in place, both in memory
            // and in storage.
            if (response.RefreshToken == null)
            {
                return;
            }

            _oidcProvider.RefreshToken = response.RefreshToken;

            // The username needed for storage is parsed from the ID token. Without an ID token,
            // the new refresh token stays in memory only and is not persisted.
            if (response.IdToken == null)
            {
                Log.Warn(
                    "OIDC response didn't contain any IdToken. Make sure the OIDC Provider is properly configured.");
                return;
            }
            var username = OidcProvider.ParseUserName(response.IdToken);

            var oidcRefreshToken = new OidcRefreshToken { RefreshToken = response.RefreshToken, Username = username };
            _secureStorage.StoreOidcRefreshToken(_oidcProvider.Name, oidcRefreshToken.ToJsonString());
        }

        private string CreateCodeChallenge()
        {
            // Every call replaces the verifier with a new 60-character alphanumeric string. The
            // challenge returned is the base64url SHA-256 of its UTF-8 bytes, as the S256 method
            // requires.
            _codeVerifier = Crypto.GenerateAlphaNumericRandomString(60);
            using (var sha = SHA256.Create())
            {
                return Base64UrlEncoder.Encode(sha.ComputeHash(Encoding.UTF8.GetBytes(_codeVerifier)));
            }
        }

        private HttpResponseMessage PostFormRequest(string url, Dictionary<string, string> form)
        {
            try
            {
                return PostFormRequestAsync(url, form).Result;
            }
            catch (AggregateException agg) when (agg.InnerException != null)
            {
                throw agg.InnerException;
            }
        }

        private async Task<HttpResponseMessage> PostFormRequestAsync(string url, Dictionary<string, string> form)
        {
            var formUrlEncodedContent = new FormUrlEncodedContent(form);
            if (!string.IsNullOrEmpty(_browserOrigin))
            {
                formUrlEncodedContent.Headers.Add("Origin", _browserOrigin);
            }

            try
            {
                // The call runs inside the try, so a non-success status raises an OidcException.
                // That exception matches neither catch filter below and reaches the caller
                // unchanged.
                var result = await Client.PostAsync(url, formUrlEncodedContent);
                if (!result.IsSuccessStatusCode)
                {
                    var content = await result.Content.ReadAsStringAsync();
                    throw new OidcException($"OIDC request failed: {result.StatusCode} - {content}.");
                }

                return result;
            }
            catch (HttpRequestException ex) when (ex.InnerException != null)
            {
                throw new IOErrorMessageException("OIDC request failed: " + ex.InnerException.Message);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                throw new IOErrorMessageException("OIDC request failed: " + ex.Message);
            }
        }

        private string CreateAuthorizeRequest(string codeChallenge, bool switchUser)
        {
            var queryStringParameters = new Dictionary<string, string>
            {
                { "response_type", "code" },
                { "scope", _oidcProvider.Scope },
                { "client_id", _oidcProvider.ClientId },
                { "state", State },
                { "redirect_uri", _redirectUrl },
                { "code_challenge", codeChallenge },
                { "code_challenge_method", "S256" }
            };

            if (switchUser)
            {
                queryStringParameters.Add("prompt", "select_account");
            }

            // Asks the provider for offline access with a consent prompt, so that it issues a
            // refresh token.
            if (_oidcProvider.GoogleWantsRefreshToken)
            {
                queryStringParameters.Add("access_type", "offline");
                queryStringParameters.Add("prompt", "consent");
            }

            // Only the values are URL-encoded, and the joined pairs replace any query already on
            // the authorize URL.
            var encodedParameters = queryStringParameters.Select(e =>
                $"{e.Key}={HttpUtility.UrlEncode(e.Value)}");

            return new UriBuilder(_oidcProvider.AuthUrl)
            {
                Query = string.Join("&", encodedParameters.ToArray())
            }.ToString();
        }

        private async Task<OidcResponseContract> PostBackChannelTokenRefreshAsync()
        {
            Log.Info("Posting token refresh request.");
            var data = new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" },
                    { "refresh_token", _oidcProvider.RefreshToken },
                    { "client_id", _oidcProvider.ClientId }
                };

            // A client secret is sent only when the provider has one configured. The same rule
            // applies to the code exchange below.
            if (_oidcProvider.GoogleClientSecret != null)
            {
                data.Add("client_secret", _oidcProvider.GoogleClientSecret);
            }

            // Errors from the POST propagate unchanged to RenewUsingRefreshTokenOnlyAsync, which
            // sorts them into connection failures and rejections.
            var result = await PostFormRequestAsync(_oidcProvider.TokenUrl, data).ConfigureAwait(false);
            var resultString = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
            return Serializer.ToObject<OidcResponseContract>(resultString);
        }

        private async Task<OidcResponseContract> PostBackChannelTokenRequestAsync(string codeVerifier, string code)
        {
            var data = new Dictionary<string, string>
                {
                    { "client_id", _oidcProvider.ClientId },
                    { "grant_type", "authorization_code" },
                    { "redirect_uri", _redirectUrl },
                    { "code_verifier", codeVerifier },
                    { "code", code }
                };

            if (_oidcProvider.GoogleClientSecret != null)
            {
                data.Add("client_secret", _oidcProvider.GoogleClientSecret);
            }

            var result = await PostFormRequestAsync(_oidcProvider.TokenUrl, data);
            return Serializer.ToObject<OidcResponseContract>(await result.Content.ReadAsStringAsync());
        }

        private async Task ListenTokenAsync(Func<Task> doneAsync, bool switchUser, Guid? liveAppInstance)
        {
            var codeChallenge = CreateCodeChallenge();

            var url = CreateAuthorizeRequest(codeChallenge, switchUser);

            Log.Info("Starting HTTP Server to receive OAuth request code.");
            var service = new OidcService(AutoAuth);
            // The handler reads the _codeVerifier field when the code arrives rather than
            // capturing a local, so it uses the verifier from the most recent CreateCodeChallenge
            // call. It stores the tokens, then awaits doneAsync, and only then cleans up the
            // external handler.
            service.OnAuthCodeReceivedAsync += async code =>
            {
                Log.Info("Received OAuth auth code. Will exchange it for a token.");
                var tokenContract = await PostBackChannelTokenRequestAsync(_codeVerifier, code);
                HandleTokenResponse(tokenContract);
                await doneAsync().ConfigureAwait(false);
                CleanUp();
            };

            await _externalAuthenticationHandler.StartAsync(service,
                url, doneAsync, false, _remedy, liveAppInstance).ConfigureAwait(false);
        }

        public override IUserAction CreateEnterPasswordAction(string id, string message, RemedyProperties remedyProperties, string groupId)
        {
            return new EnterPasswordExternalAction(id, Provider.Name, message, remedyProperties, groupId);
        }

        public override RenewUserAction CreateRenewAction()
        {
            return new RenewOidcTokenAction(Provider.Name);
        }

        /// <summary>
        /// No new OidcService is created here. A new verifier and authorize URL are generated, and
        /// the exchange relies on the callback registered by ListenTokenAsync, which reads the
        /// field and so picks up this verifier.
        /// </summary>
        public void Retry(bool switchUser, Guid? liveAppInstance)
        {
            var codeChallenge = CreateCodeChallenge();
            var url = CreateAuthorizeRequest(codeChallenge, switchUser);
            Log.Info("Opening OIDC auth URL on default browser.");
            _externalAuthenticationHandler.OpenBrowserAndNavigate(url, false, _remedy, liveAppInstance);
        }
    }
}
