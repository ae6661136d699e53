using System;
using System.Threading.Tasks;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Debug;
using StreamJsonRpc;

// ReSharper disable UnusedMember.Global - Used by UI via JSON RPC
namespace Shared.Client.App.Connection.LiveApps.Empower
{
    /// <summary>
    /// Each public method is a JSON-RPC entry point that the UI calls by name. That is why the
    /// names are lower camel case, and renaming one changes what the UI must send. StreamJsonRpc
    /// also matches a name sent without its Async suffix. Most methods wrap their arguments in a
    /// contract, hand it to the matching contract logic, and return that logic's response object to
    /// the UI unchanged.
    /// </summary>
    public class EmpowerRpcService : EmpowerRpcServiceHandshake
    {
        /// <summary>
        /// Assigned only in the constructor. Every contract call in this class goes through this
        /// one instance.
        /// </summary>
        private EmpowerIncomingContractLogic incomingContractLogic;
        /// <summary>
        /// Fixed at construction, so a connection cannot change its web status later. Every
        /// NotAllowedOnWeb check reads this value.
        /// </summary>
        private bool isWebClient;
        /// <summary>
        /// Put on each SAML login contract so the flow started from here is tied to this live app
        /// instance.
        /// </summary>
        private readonly Guid liveAppInstance;

        public EmpowerRpcService(StatusProvider statusProvider, EmpowerIncomingContractLogic incomingContractLogic, bool isWeb, Guid liveAppInstance) : base(statusProvider)
        {
            this.incomingContractLogic = incomingContractLogic;
            isWebClient = isWeb;
            this.liveAppInstance = liveAppInstance;
        }


        //
        //  BEGIN EmpowerRPCService documented API
        //  Keep this section in sync with API.yaml
        //


        /// <summary>
        /// The UI is now able to send RPCs
        /// Typically called when the UI is Ready
        /// </summary>
        /// <param name="autoLogin"></param>
        ///  <param name="storedSettingsBlob"></param>
        public async Task readyAsync(bool autoLogin = true, string storedSettingsBlob = null)
        {
            // Ready runs first. The login error is cleared only after it, and only for web
            // clients.
            StatusProvider.Ready(new ReadyParams {AutoLogin = autoLogin, StoredSettingsBlob = storedSettingsBlob});
            // Removes the login error when we reload the UI
            if (StatusProvider.AppSettings.ClientType == ClientType.Web)
            {
                await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                    new RemoveLoginErrorContractLogic(new RespondGenericContract())
                ).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// The UI updates the Client with the selected profile
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public async Task<object> setProfileAsync(string profile)
        {
            // Web clients may set the profile, but removing one is refused.
            Log.Debug($"setProfile to '{profile}'");
            // The type argument names the contract the logic was built with. Keep the two in step
            // when changing either.
            return await incomingContractLogic.ContractResponseAsync<SetProfileContract>(
                new SetProfileContractLogic(new SetProfileContract { Profile = profile })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI issues a remove profile
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public async Task<object> removeProfileAsync(string profile)
        {
            Log.Debug($"removeProfile '{profile}'");
            // The request is logged before the guard, so a refused web call still leaves its debug
            // line.
            NotAllowedOnWeb();
            return await incomingContractLogic.ContractResponseAsync<SetProfileContract>(
                new RemoveProfileContractLogic(new SetProfileContract { Profile = profile })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client with the selected autoStart value
        /// </summary>
        /// <param name="autoStart"></param>
        /// <returns></returns>
        public async Task<object> setAutoStartAsync(bool autoStart)
        {
            Log.Debug($"SetAutoStart to '{autoStart}'");
            // Auto-start is refused for web callers before the contract is built.
            NotAllowedOnWeb();
            return await incomingContractLogic.ContractResponseAsync<SetAutoStartContract>(
                new SetAutoStartContractLogic(new SetAutoStartContract { AutoStart = autoStart })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI updates the Client with the selected autoSaml value
        /// </summary>
        /// <param name="autoSaml"></param>
        /// <returns></returns>
        public async Task<object> setAutoSamlAsync(bool autoSaml)
        {
            // Not guarded, so web clients may change auto-SAML, unlike auto-start and pin caching.
            Log.Debug($"SetAutoSaml to '{autoSaml}'");
            return await incomingContractLogic.ContractResponseAsync<SetAutoSamlContract>(
                new SetAutoSamlContractLogic(new SetAutoSamlContract { AutoSaml = autoSaml })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI updates the Client with the selected pinCaching value
        /// </summary>
        /// <param name="pinCaching"></param>
        /// <returns></returns>
        public async Task<object> setPinCachingAsync(bool pinCaching)
        {
            Log.Debug($"SetPinCaching to '{pinCaching}'");
            // Pin caching is desktop-only, so web callers are refused here.
            NotAllowedOnWeb();
            return await incomingContractLogic.ContractResponseAsync<SetPinCachingContract>(
                new SetPinCachingContractLogic(new SetPinCachingContract { PinCaching = pinCaching })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI asks the Client if User Approval Mode should be enforced
        /// </summary>
        /// <returns></returns>
        public async Task<object> verifyUserApprovalAsync(string compilerSuppression = null)
        {
            Log.Debug($"VerifyUserApproval");
            // No input is taken, and the contract is sent empty.
            return await incomingContractLogic.ContractResponseAsync<VerifyUserApprovalContract>(
                new VerifyUserApprovalContractLogic(new VerifyUserApprovalContract())
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI updates the Client with the provided Evsatix SDP URL
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<object> setProvidedUrlAsync(string url)
        {
            // Uses the same SetMimeUrlContractLogic as setMimeUrlAsync but does not set AutoLogin,
            // so the contract carries whatever that property holds by default.
            Log.Debug($"SetProvidedUrl with '{url}'");
            NotAllowedOnWeb();
            return await incomingContractLogic.ContractResponseAsync<UrlContract>(
                new SetMimeUrlContractLogic(new UrlContract { Url = url })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI asks the client to validate a given url
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<object> validateUrlAsync(string url)
        {
            // Validation is desktop-only too. A web caller gets the error instead of a validation
            // result.
            Log.Debug($"ValidateUrl with '{url}'");
            NotAllowedOnWeb();
            return await incomingContractLogic.ContractResponseAsync<UrlContract>(
                new ValidateUrlContractLogic(new UrlContract { Url = url })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client with the provided Mime URL
        ///  autoLogin will cancel the user setting the URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="autoLogin"></param>
        /// <returns></returns>
        public async Task<object> setMimeUrlAsync(string url, bool autoLogin)
        {
            // Here AutoLogin comes from the caller and travels in the same contract as the URL.
            Log.Debug($"SetMimeUrl with '{url}', autoLogin: {autoLogin}");
            NotAllowedOnWeb();
            return await incomingContractLogic.ContractResponseAsync<UrlContract>(
              new SetMimeUrlContractLogic(new UrlContract { Url = url, AutoLogin = autoLogin })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client with the selected locale
        /// </summary>
        /// <param name="locale"></param>
        /// <returns></returns>
        public async Task<object> setLocaleAsync(string locale)
        {
            // Not guarded, so web clients can set the locale.
            Log.Debug($"setLocale to '{locale}'");
            return await incomingContractLogic.ContractResponseAsync<SetLocaleContract>(
                new SetLocaleContractLogic(new SetLocaleContract { Locale = locale })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI updates the Client with the username and password to login automatically
        ///  Id is empty, since this login was not triggered by a request
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="rememberMe"></param>
        /// <param name="useStoredCredentials"></param>
        /// <returns></returns>
        public async Task<object> loginCredentialsAsync(string username, string password, bool rememberMe = false, bool useStoredCredentials = false)
        {
            // Only the username is logged. The password goes into the contract and never into the
            // log. The crypto key from the app settings is passed to the logic alongside the
            // contract.
            Log.Debug($"LoginCredentials with username '{username}'");
            return await incomingContractLogic.ContractResponseAsync<LoginCredentialsContract>(
                new LoginCredentialsContractLogic(new LoginCredentialsContract
                {
                    Username = username,
                    Password = password,
                    RememberMe = rememberMe,
                    UseStoredCredentials = useStoredCredentials
                }, StatusProvider.AppSettings.CryptoKey)
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client to login with SAML
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> loginSamlAsync(string? compilerSuppression = null)
        {
            Log.Debug($"LoginSaml");
            // The instance id is the only value set on this contract.
            return await incomingContractLogic.ContractResponseAsync<LoginSamlContract>(
                new LoginSamlContractLogic(new LoginSamlContract { LiveAppInstance = liveAppInstance })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client to login with SAML for Switch User
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> switchUserExternalAsync(string? compilerSuppression = null)
        {
            Log.Debug($"SwitchUserExternal");
            // Same logic and contract as loginSamlAsync. Setting SwitchUser to true is the only
            // difference.
            return await incomingContractLogic.ContractResponseAsync<LoginSamlContract>(
                new LoginSamlContractLogic(new LoginSamlContract { SwitchUser = true, LiveAppInstance = liveAppInstance })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client to login with certificate
        /// </summary>
        /// <param name="thumbprint"></param>
        /// <returns></returns>
        public async Task<object> loginCertificateAsync(string thumbprint)
        {
            // The thumbprint goes into the contract but not into the log.
            Log.Debug("LoginCertificate");
            return await incomingContractLogic.ContractResponseAsync<LoginCertificateContract>(
              new LoginCertificateContractLogic(new LoginCertificateContract() { Thumbprint = thumbprint })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the client with the Card PIN
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public async Task<object> loginCertificatePinAsync(string pin)
        {
            // The PIN is passed on but not logged.
            Log.Debug($"LoginCertificatePin");
            return await incomingContractLogic.ContractResponseAsync<LoginCertificateContract>(
                new LoginCertificatePinContractLogic(new LoginCertificateContract() { Pin = pin })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the client to cancel Card PIN entry
        ///  Id is empty, cancel is not per request
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> loginCertificatePinCancelAsync(string compilerSuppression = null)
        {
            // Cancel reuses the PIN logic. CancelPin is set and Pin is not, so the logic tells the
            // two cases apart by the flag.
            Log.Debug($"LoginCertificatePinCancel");
            return await incomingContractLogic.ContractResponseAsync<LoginCertificateContract>(
                new LoginCertificatePinContractLogic(new LoginCertificateContract() { CancelPin = true })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the client with refresh new certificate list
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> loginCertificateRefreshAsync(string compilerSuppression = null)
        {
            // Refresh goes through its own logic, but the contract type is shared with the
            // certificate and PIN calls.
            Log.Debug("loginCertificateRefresh");
            return await incomingContractLogic.ContractResponseAsync<LoginCertificateContract>(
                new LoginCertificateRefreshLogic(new LoginCertificateContract() { Refresh = true })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the client with the MFA pin, and then sends it to Controller
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public async Task<object> loginMfaCodeAsync(string pin)
        {
            // The MFA code is passed on but not logged.
            Log.Debug($"LoginMfaCode");
            return await incomingContractLogic.ContractResponseAsync<LoginMfaCodeContract>(
                new LoginMfaCodeContractLogic(new LoginMfaCodeContract() { Pin = pin })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client to login with FIDO2
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> loginMfaFido2Async(string compilerSuppression = null)
        {
            Log.Debug($"LoginMfaFido2");
            // The FIDO2 start carries no data, so the logic receives an empty contract.
            return await incomingContractLogic.ContractResponseAsync<EmptyContract>(
                new LoginMfaFido2ContractLogic(new EmptyContract())
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client to login with FIDO2 Secure Device Pin
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public async Task<object> loginMfaFido2PinAsync(string pin)
        {
            // The FIDO2 PIN is passed on but not logged.
            Log.Debug("LoginMFaFido2Pin");
            return await incomingContractLogic.ContractResponseAsync<LoginMfaCodeContract>(
                new LoginMfaFido2PinContractLogic(new LoginMfaCodeContract { Pin = pin })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client to login with MFA Push
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> loginMfaPushAsync(string compilerSuppression = null)
        {
            Log.Debug($"LoginMfaPush");
            // The push start carries no data either.
            return await incomingContractLogic.ContractResponseAsync<EmptyContract>(
                new LoginMfaPushContractLogic(new EmptyContract())
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client to remove the login error
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> removeLoginErrorAsync(string compilerSuppression = null)
        {
            Log.Debug("removeLoginError");
            // The same removal runs automatically from readyAsync for web clients. This call lets
            // any client request it.
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RemoveLoginErrorContractLogic(new RespondGenericContract())
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the client to abort profile selection
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> abortProfileSelectionAsync(string compilerSuppression = null)
        {
            Log.Debug($"AbortProfileSelection");
            return await incomingContractLogic.ContractResponseAsync<EmptyContract>(
                new AbortProfileSelectionContractLogic(new EmptyContract())
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the client to cancel autologin
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> cancelAutoLoginAsync(string compilerSuppression = null)
        {
            Log.Debug($"CancelAutoLogin");
            return await incomingContractLogic.ContractResponseAsync<EmptyContract>(
                new CancelAutoLoginContractLogic(new EmptyContract())
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the client to cancel the login
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> cancelLoginAsync(string compilerSuppression = null)
        {
            Log.Debug($"CancelLogin");
            return await incomingContractLogic.ContractResponseAsync<EmptyContract>(
                new CancelLoginContractLogic(new EmptyContract())
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI updates the Client to logout
        /// </summary>
        public void logout(string compilerSuppression = null)
        {
            // Synchronous. It returns to the UI once Logout returns, with no response object.
            Log.Debug($"Logout");
            incomingContractLogic.Logout();
        }

        /// <summary>
        /// The UI updates the Client to suspend
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task suspendAsync(string compilerSuppression = null)
        {
            // Refused for web callers before anything runs. The task completes only after the
            // suspend itself finishes.
            Log.Debug($"Suspend");
            NotAllowedOnWeb();
            await incomingContractLogic.SuspendAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client to resume
        /// </summary>
        public void resume(string compilerSuppression = null)
        {
            // Synchronous, and refused for web clients like suspend.
            Log.Debug($"Resume");
            NotAllowedOnWeb();
            incomingContractLogic.Resume();
        }
        /// <summary>
        /// Shuts the client down and is refused for web clients. The request is logged at Info
        /// rather than Debug, so it shows at normal log levels.
        /// </summary>
        public void quit(string compilerSuppression = null)
        {
            Log.Info("Quit request received from UI.");
            NotAllowedOnWeb();
            incomingContractLogic.Shutdown();
        }

        /// <summary>
        /// The UI updates the client to get the Controller Message of the Day
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondMotdAsync(string id)
        {
            Log.Debug($"respondMotd with id: {id}");
            // The id travels in the contract so the logic can match this response to its message.
            return await incomingContractLogic.ContractResponseAsync<MessageOfTheDayContract>(
                new RespondMotdContractLogic(new MessageOfTheDayContract { Id = id })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI responds with an UnsupportedShortcutContract once it has closed the Controller Message of the Day
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondUnsupportedShortcutAsync(string id)
        {
            Log.Debug($"respondUnsupportedShortcut with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondUnsupportedShortcutContractLogic(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI activates a user action.  If the Action Id does not exist, it is ignored.
        /// Typically, the Action Id will correspond to a shortcut, and the UI will only send shortcuts that are
        /// available to the user.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> activateUserActionAsync(string id)
        {
            Log.Debug($"activateUserAction with id: {id}");
            // Unknown ids are passed on as they are. The contract logic handles unknown ids, not
            // this method.
            return await incomingContractLogic.ContractResponseAsync<UserActionContract>(
                new ActivateActionContractLogic(new UserActionContract { Id = id })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI deactivates a user action.  If the Action Id does not exist, it is ignored.
        /// Typically, the Action Id will correspond to a shortcut, and the UI will only send shortcuts that are
        /// available to the user.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> deactivateUserActionAsync(string id)
        {
            Log.Debug($"deactivateUserAction with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<UserActionContract>(
                new DeactivateActionContractLogic(new UserActionContract { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI hides the requested message
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondMessageAsync(string id)
        {
            Log.Debug($"RespondMessage with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondMessageContractLogic(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds with user selected reason for the reauthentication
        /// </summary>
        /// <param name="id"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public async Task<object> respondReasonAsync(string id, string reason)
        {
            Log.Debug($"RespondReason with id:{id} and reason: {reason}");
            return await incomingContractLogic.ContractResponseAsync<RespondReasonContract>(
                new RespondReasonContractLogic(new RespondReasonContract { Id = id, Reason = reason })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds with updated login credentials for the reauthentication
        /// </summary>
        /// <param name="id"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<object> respondRenewCredentialsAsync(string id, string password)
        {
            // The password goes into the contract but not into the log.
            Log.Debug($"RespondRenewCredentials with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondCredentialsContract>(
                new RespondRenewCredentialsContractLogic(new RespondCredentialsContract { Id = id, Password = password })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds with selected card certificate for the reauthentication
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondRenewCertificateAsync(string id)
        {
            Log.Debug($"RespondRenewCertificate with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondRenewCertificateContractLogic(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds with PIN for the card used for the reauthentication
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pin"></param>
        /// <returns></returns>
        public async Task<object> respondRenewCertificatePinAsync(string id, string pin)
        {
            Log.Debug($"RespondRenewCertificatePin with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondCertificatePinContract>(
                new RespondRenewCertificatePinContractLogic(new RespondCertificatePinContract { Id = id, Pin = pin })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds that the SAML authentication has started
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondRenewExternalAsync(string id)
        {
            Log.Debug($"RespondRenewExternal with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondRenewExternalContractLogic(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds with OTP for the reauthentication
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pin"></param>
        /// <returns></returns>
        public async Task<object> respondMfaCodeAsync(string id, string pin)
        {
            Log.Debug($"RespondMfaCode with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondMfaContract>(
                new RespondMfaContractLogic(new RespondMfaContract { Id = id, Pin = pin })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds that the FIDO2 challenge has started
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondMfaFido2Async(string id)
        {
            Log.Debug($"RespondMfaFido2 with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondMfaFido2ContractLogic(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds with FIDO2 Pin for the the reauthentication
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pin"></param>
        /// <returns></returns>
        public async Task<object> respondMfaFido2PinAsync(string id, string pin)
        {
            Log.Debug($"RespondMfaFido2Pin with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondMfaContract>(
                new RespondMfaFido2PinContractLogic(new RespondMfaContract { Id = id, Pin = pin })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds that the MFA Push challenge has started
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondMfaPushAsync(string id)
        {
            Log.Debug($"RespondMfaPush with id: {id}");
            // The push response is wrapped in a UserActionContract, not in the generic respond
            // contract used by the FIDO2 response.
            return await incomingContractLogic.ContractResponseAsync<UserActionContract>(
                new RespondMfaPushContractLogic(new UserActionContract { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds with login credentials for the reauthentication
        /// </summary>
        /// <param name="id"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<object> respondEnterPasswordAsync(string id, string password)
        {
            Log.Debug($"respondEnterPassword with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondCredentialsContract>(
                new RespondEnterPasswordContractLogic(new RespondCredentialsContract { Id = id, Password = password })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds with selected card certificate for the reauthentication
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondEnterPasswordCertificateAsync(string id)
        {
            // Shares its name with the two-argument overload below. The one-argument call selects
            // the certificate, and the two-argument call carries the PIN through a different
            // contract logic. The argument count is the only thing that keeps the two apart on the
            // wire.
            Log.Debug($"respondEnterPasswordCertificate with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondEnterPasswordCertificateContractLogic(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds with PIN for the card used for the reauthentication
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pin"></param>
        /// <returns></returns>
        public async Task<object> respondEnterPasswordCertificateAsync(string id, string pin)
        {
            // Only the id is logged. The PIN stays out of the log, as in every PIN and password
            // method here.
            Log.Debug($"respondEnterPasswordCertificate with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondCertificatePinContract>(
                new RespondEnterPasswordCertificatePinContractLogic(new RespondCertificatePinContract { Id = id, Pin = pin })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds that the SAML authentication has started
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondEnterPasswordExternalAsync(string id)
        {
            Log.Debug($"respondEnterPasswordExternal with id:{id}");
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondEnterPasswordExternalContractLogic(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds to fallback profile reconnect prompt
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondReconnectFallbackProfileAsync(string id)
        {
            Log.Debug($"respondReconnectFallbackProfile with id: {id}");
            // The reconnect and the cancel share the generic contract but go to separate logic
            // classes.
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondReconnectFallbackProfile(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI responds to fallback profile reconnect cancellation
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondCancelReconnectFallbackProfileAsync(string id)
        {
            Log.Debug($"respondCancelReconnectFallbackProfile with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondCancelReconnectFallbackProfile(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI responds to client update prompt
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<object> respondClientUpdateAsync(string compilerSuppression = null)
        {
            Log.Debug($"respondClientUpdate");
            // The update response carries no id, so it cannot refer to one particular prompt.
            return await incomingContractLogic.ContractResponseAsync<EmptyContract>(
                new RespondClientUpdateContractLogic(new EmptyContract())
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI responds to profile configuration update prompt
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> respondProfileConfigurationUpdateAsync(string id)
        {
            // This log line omits the id, unlike the other respond methods.
            Log.Debug($"respondProfileConfigurationUpdate");
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondProfileConfigurationUpdateContractLogic(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// UI request revert MFA user action back
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> triggerUserActionBackAsync(string id)
        {
            // The log text is respondUserActionBack, not the method name, so search the logs under
            // that name.
            Log.Debug("respondUserActionBack");
            return await incomingContractLogic.ContractResponseAsync<RespondGenericContract>(
                new RespondUserActionBackLogic(new RespondGenericContract { Id = id })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI reports that an application has been triggered by the user
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> appTriggeredAsync(string id)
        {
            Log.Debug($"appTriggered with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<AppTriggeredContract>(
                new AppTriggeredContractLogic(new AppTriggeredContract() { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI reports that an application has been cancelled by the user
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> appCancelledAsync(string id = null)
        {
            Log.Debug($"respondAppCancelled with id: {id}");
            return await incomingContractLogic.ContractResponseAsync<AppCancelledContract>(
                new AppCancelledContractLogic(new AppCancelledContract() { Id = id })
            ).ConfigureAwait(false);
        }
        /// <summary>
        /// The UI requests the log from the client and the client to save it to disk.
        /// </summary>
        /// <param name="compilerSuppression"></param>
        /// <returns></returns>
        public async Task<string> saveLogs(string compilerSuppression = null)
        {
            // Unlike the other methods, this goes straight to the status provider instead of
            // through contract logic and returns the string it produces. It is not guarded against
            // web callers. The name has no Async suffix, so the UI calls it as saveLogs.
            Log.Debug($"saveLogs");
            return await StatusProvider.SaveLogsAsync().ConfigureAwait(false);
        }



        /// <summary>
        /// The UI updates the client to get the entitlements
        /// </summary>
        /// <param name="compilerSuppression"></param>
        public async Task<object> getEntitlementsAsync(string? compilerSuppression = null)
        {
            Log.Debug($"getEntitlements");
            // The logic's response is returned unchanged.
            return await incomingContractLogic.ContractResponseAsync<EmptyContract>(
                new GetEntitlementsContractLogic(new EmptyContract())
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI updates the Client with system information
        /// </summary>
        /// <param name="locale"></param>
        /// <param name="os"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>

        public async Task<object> systemInformationAsync(string locale, string os, string deviceId, BrowserInformation browser, string host)
        {
            // Browser and host go into the contract but are left out of the log line.
            Log.Debug($"systemInformation with locale {locale}, os {os}, deviceId {deviceId}");
            return await incomingContractLogic.ContractResponseAsync<SetSystemInformationContract>(
                new SetSystemInformationContractLogic(
                    new SetSystemInformationContract { Locale = locale, Os = os, DeviceId = deviceId, Browser = browser, Host = host })
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// The UI informs tray application that portal introduction as been shown
        /// </summary>
        public void portalBannerShown()
        {
            Log.Debug("Portal introduction banner has been shown");
            // Handled entirely by the status provider, with no contract round trip.
            StatusProvider.PortalIntroductionShown();
        }
        /// <summary>
        /// The UI informs tray application that there will be no intro message shown in default portal
        public void setNoIntroMessage()
        {
            Log.Debug("setNoIntroMessage received");
            // Always passes true, so this call can only set the flag, never clear it.
            StatusProvider.SetNoIntroMessage(true);
        }
        /// <summary>
        /// Logs a warning on every call. It is not guarded by NotAllowedOnWeb, so any client, web
        /// included, can trigger a web profile reload.
        /// </summary>
        public void reloadWebProfiles()
        {
            Log.Warn("reloadWebProfiles: Should only be used for debug. If you're seeing this, something is wrong.");
            StatusProvider.ReloadWebProfiles();
        }
        //
        //  END EmpowerRpcService documented API
        //

        /// <summary>
        /// Denies the request if being called from a web client
        /// </summary>
        private void NotAllowedOnWeb()
        {
            // Every desktop-only method calls this before building its contract, so a web caller
            // gets an error and no client state changes. It reads the flag fixed at construction,
            // not the client type in the app settings. StreamJsonRpc sends a LocalRpcException
            // back to the caller as a JSON-RPC error with its own code, so the UI receives
            // code -10 with the message "Not allowed". In the async methods the throw faults the
            // returned task, and the caller sees the same error.
            if (isWebClient)
            {
                Log.Warn("Web Client attempted an API that is not allowed.");
                throw new LocalRpcException("Not allowed") { ErrorCode = -10 };
            }
        }
    }
}
// ReSharper restore UnusedMember.Global
