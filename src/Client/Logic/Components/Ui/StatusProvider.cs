/*
 * Sits between the UI and the client logic. It forwards UI commands (logout, suspend, profile
 * switch, settings toggles, updates) to the session, setup, settings and update components, and
 * re-raises their events as its own. Most state it exposes comes from the session collection's
 * current session, with instance-owned defaults when there is none. HandleSessionChanging moves
 * its subscriptions from the outgoing session's action center and details handler to the new
 * session's, so UI listeners keep one stable set of events. Many operations end with
 * SendCurrentState, which only raises OnSendCurrentState so the UI can pull fresh state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Client.App;
using Shared.Client.App.Connection;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Ui
{
    public class StatusProvider : IActionCenterConsumer
    {
        /// <summary>
        /// Its OnSaveLogs event is answered by HandleSaveLogs, which adds session info and returns
        /// the shortcut store.
        /// </summary>
        private readonly LogPackageHandler _logPackageHandler;

        private readonly ISettingsManager _settingsManager;
        private readonly ISecureStorage _secureStorage;
        private readonly ISystemInformationProvider _systemInformationProvider;
        /// <summary>
        /// In-memory settings shared with the UI; the Set* methods change them first and then copy
        /// them into the settings manager through UpdateSettings.
        /// </summary>
        public readonly AppSettings AppSettings;

        private readonly IVersionUpdateLogic _versionUpdateLogic;

        /// <summary>
        /// Set when a web-profile reload signal arrives while a session is active; Logout clears it
        /// and runs the postponed reload.
        /// </summary>
        private bool _profilesNeedReload;

        private readonly SessionCollection _sessionCollection;
        /// <summary>
        /// Assigned after construction through the SessionCollectionLogic setter. Logout,
        /// SuspendAsync, Resume and the profile-selection members use it without a null check, so
        /// it must be set before they are called.
        /// </summary>
        private SessionCollectionLogic _sessionCollectionLogic;
        public SetupLogic SetupLogic { get; }
        /// <summary>
        /// The getter is private, so outside code can replace the instance but not read it. Each
        /// assignment subscribes this provider to the new instance's events.
        /// </summary>
        public SessionCollectionLogic SessionCollectionLogic
        {
            private get => _sessionCollectionLogic;
            set
            {
                _sessionCollectionLogic = value;
                _sessionCollectionLogic.OnSendCurrentState += SendCurrentState;
                _sessionCollectionLogic.OnFinishProfileSwitch += HandleOnFinishProfileSwitch;
                // A selected profile id is written straight into the settings manager as the
                // stored profile.
                _sessionCollectionLogic.OnProfileSelected += (profileId) => _settingsManager.Profile = profileId;
            }
        }
        public bool IsSessionFallback()
        {
            return _sessionCollectionLogic.IsFallbackSession();
        }

        public DateTimeOffset GetFirstUnavailableAtInGroup()
        {
            return _sessionCollectionLogic.GetFirstUnavailableAtInGroup();
        }
        /// <summary>
        /// This is null when the collection has no current session; the properties below use ?.
        /// with fallbacks for that case.
        /// </summary>
        private ISessionLogic CurrentSessionLogic => _sessionCollection.CurrentSessionLogic;
        public IActionCenter ActionCenter => CurrentSessionLogic?.ActionCenter;
        /// <summary>
        /// This store is returned whenever there is no action center or it offers no store, so
        /// AppShortcutStore never yields null.
        /// </summary>
        private readonly AppShortcutStore _defaultShortcutStore = new AppShortcutStore();
        public AppShortcutStore AppShortcutStore => ActionCenter?.AppShortcutStore ?? _defaultShortcutStore;
        private readonly ControllerDefinedClientSettings _clientSettingsDefault = new ControllerDefinedClientSettings();
        public ControllerDefinedClientSettings ClientSettings => CurrentSessionLogic?.ClientSettings ?? _clientSettingsDefault;
        public string HelpUrl => CurrentSessionLogic?.HelpUrl;
        public bool ShouldAutoLogin { get; set; }
        /// <summary>
        /// Unlike its neighbours, this reads CurrentSessionLogic without ?., so it requires a
        /// current session.
        /// </summary>
        public bool IsProfileGroup => CurrentSessionLogic.Profile.Grouping != null;

        private readonly SessionDetailsHandler _sessionDetailsHandlerDefault = new SessionDetailsHandler();
        public SessionDetailsHandler SessionDetailsHandler => CurrentSessionLogic?.SessionDetailsHandler ?? _sessionDetailsHandlerDefault;
        /// <summary>
        /// With no session the status reads Idle, which ReloadWebProfiles treats as free to reload
        /// immediately.
        /// </summary>
        public ConnectionStatus ConnectionStatus => CurrentSessionLogic?.ConnectionStatus ?? ConnectionStatus.Idle;
        public bool Suspended => CurrentSessionLogic?.IsSuspended ?? false;

        /// <summary>
        /// The current collective is identified by the current profile's CA fingerprint, or is null
        /// without a session.
        /// </summary>
        public string CurrentCollective => CurrentSessionLogic?.Profile.CaFingerprint;
        public IEnumerable<Profile> Profiles => _sessionCollection.Profiles;
        public Profile? SelectedProfile => _sessionCollection.SelectedProfile;

        public bool HasPendingVersionUpdate => _versionUpdateLogic.HasPendingVersionUpdate();
        public bool UserApprovalMode => _settingsManager.UserApprovalMode;

        public IReadOnlyList<string> ProfilesControlledByAdminCollectives
        {
            get => _settingsManager.ProfilesControlledByAdminCollectives;
            set => _settingsManager.ProfilesControlledByAdminCollectives = value;
        }

        public event SuspendOrResumeDelegate OnSuspendOrResume;
        public event CleanUpStateDelegate OnCleanUpState;
        public event SendCurrentStateDelegate OnSendCurrentState;
        public event SendStoredSettingsDelegate OnSendStoredSettings;
        public event ShutdownDelegate OnShutdown;
        public event ReadyDelegate OnReady;
        /// <summary>
        /// An async event, raised through AsyncEvent.InvokeAsync and awaited before the state is
        /// pushed.
        /// </summary>
        public event Func<Task> OnPendingConsumerActionsUpdatedAsync;
        public event SamlLinkDelegate OnSendSamlLink;
        public event WeblinkActivatedDelegate OnSendWeblink;
        public event LogoutDelegate OnLogout;
        public event System.Action OnWebStatusUpdated;
        /// <summary>
        /// Wires setup updates, secure-storage reload and blob changes, log saving, session changes
        /// and profile-switch start to this provider; the session logic is hooked later through its
        /// setter.
        /// </summary>
        public StatusProvider(SetupLogic setupLogic, LogPackageHandler logPackageHandler, ISettingsManager settingsManager, ISecureStorage secureStorage, ISystemInformationProvider systemInformationProvider, IVersionUpdateLogic versionUpdateLogic, AppSettings appSettings, SessionCollection sessionCollection)
        {
            SetupLogic = setupLogic;
            _versionUpdateLogic = versionUpdateLogic;
            SetupLogic.OnSetupUpdated += SendCurrentState;
            _logPackageHandler = logPackageHandler;
            _logPackageHandler.OnSaveLogs += HandleSaveLogs;
            _settingsManager = settingsManager;
            _secureStorage = secureStorage;
            _secureStorage.OnReload += ReloadWebProfiles;
            _secureStorage.OnBlobChanged += SendStoredSettings;
            _systemInformationProvider = systemInformationProvider;
            AppSettings = appSettings;
            _sessionCollection = sessionCollection;
            _sessionCollection.OnSessionChanging += HandleSessionChanging;
            _sessionCollection.OnStartProfileSwitch += HandleOnStartProfileSwitch;
        }

        public List<IAction> GetPendingConsumerActions()
        {
            // Without a session this returns a new empty list rather than null.
            return ActionCenter != null ? ActionCenter.GetPendingConsumerActions() : new List<IAction>();
        }

        public IUserAction GetUserActionFromId(string id)
        {
            return ActionCenter?.GetUserActionFromId(id);
        }

        /// <summary>
        /// Stores the flag in the shared update data and pushes the new state right away.
        /// </summary>
        public void HandleIsClientUpdatingState(bool isUpdating)
        {
            AppSettings.UpdateClientData.IsClientUpdating = isUpdating;
            SendCurrentState();
        }
        private void HandleOnStartProfileSwitch()
        {
            // Marks a switch as running with the local start time and pushes state so the UI sees
            // it.
            AppSettings.LastProfileSwitch = new SwitchingProfileInformation()
            {
                SwitchingStatus = ProfileSwitching.Switching,
                Timestamp = new DateTimeOffset(DateTime.Now)
            };
            SendCurrentState();
        }
        private void HandleOnFinishProfileSwitch()
        {
            // Only a switch in progress is marked Done, so a finish without a preceding start
            // leaves the record unchanged. No state is pushed here.
            if (AppSettings.LastProfileSwitch.SwitchingStatus == ProfileSwitching.Switching)
            {
                AppSettings.LastProfileSwitch = new SwitchingProfileInformation()
                {
                    SwitchingStatus = ProfileSwitching.Done,
                    Timestamp = new DateTimeOffset(DateTime.Now)
                };
            }
        }
        private void HandleSessionChanging(ISessionLogic sessionLogic)
        {
            // Detaches from the action center and details handler the collection still exposes, so
            // events of the outgoing session stop reaching the UI and no handler is attached
            // twice.
            if (ActionCenter != null)
            {
                ActionCenter.OnPendingConsumerActionsUpdatedAsync -= NotifyOnPendingConsumerActionsUpdatedAsync;
                ActionCenter.OnSendWeblink -= NotifyOnSendWeblink;
                ActionCenter.OnSendSamlLink -= NotifyOnSendSamlLink;
                ActionCenter.OnSendCurrentState -= SendCurrentState;
            }
            if (SessionDetailsHandler != null)
            {
                SessionDetailsHandler.OnWebStatusUpdated -= NotifyOnWebStatusUpdated;
            }
            // A null session leaves the provider detached until the next change.
            if (sessionLogic == null)
            {
                Log.Info("No session currently in use");
                return;
            }
            sessionLogic.SessionDetailsHandler.OnWebStatusUpdated += NotifyOnWebStatusUpdated;
            // Raised right away so listeners refresh against the new session's web status.
            OnWebStatusUpdated?.Invoke();
            Log.Debug("Session has been updated");
            // The new session's action-center events are re-raised as this provider's events
            // through the Notify* methods.
            sessionLogic.ActionCenter.OnPendingConsumerActionsUpdatedAsync += NotifyOnPendingConsumerActionsUpdatedAsync;
            sessionLogic.ActionCenter.OnSendWeblink += NotifyOnSendWeblink;
            sessionLogic.ActionCenter.OnSendSamlLink += NotifyOnSendSamlLink;
            sessionLogic.ActionCenter.OnSendCurrentState += SendCurrentState;
        }

        public void SendCurrentState()
        {
            OnSendCurrentState?.Invoke();
        }

        public void CleanState()
        {
            Log.Debug("Clean state");
            OnCleanUpState?.Invoke();
        }

        /// <summary>
        /// After the session logout, runs the profile reload that ReloadWebProfiles postponed
        /// during the session; the flag is cleared before the reload starts.
        /// </summary>
        public void Logout(bool clearCredentials)
        {
            Log.Debug("Logging out");
            _sessionCollectionLogic.Logout(clearCredentials);
            if (_profilesNeedReload)
            {
                _profilesNeedReload = false;
                SetupLogic.ReloadProfilesForWebAsync();
            }
        }

        /// <summary>
        /// Suspension completes before listeners are told; NotifyOnSuspendOrResume then also pushes
        /// the state.
        /// </summary>
        public async Task SuspendAsync()
        {
            Log.Debug("Suspending");
            await SessionCollectionLogic.SuspendAsync();
            NotifyOnSuspendOrResume();
        }

        public void Resume()
        {
            Log.Debug("Resuming");
            SessionCollectionLogic.Resume();
            NotifyOnSuspendOrResume();
        }

        public void Shutdown()
        {
            Log.Debug("Shutting down");
            OnShutdown?.Invoke();
        }

        /// <summary>
        /// Hands the id to SetupLogic.SetProfileAsync without awaiting it, so this returns before
        /// the switch completes.
        /// </summary>
        public void SwitchProfile(string id)
        {
            Log.Debug($"Switch profile {id}");
            SetupLogic.SetProfileAsync(id);
        }

        public void AbortProfileSelection()
        {
            _sessionCollectionLogic.AbortProfileSelection();
        }

        public bool ProfileSelectionOngoing => _sessionCollectionLogic.ProfileSelectionOngoing;

        public void ReloadWebProfiles()
        {
            Log.Info("Signal received for reloading web profiles.");
            // Reloading happens only while no session is signed in: idle, or waiting for the sign-in.
            // Otherwise it is postponed until Logout.
            if (ConnectionStatus is ConnectionStatus.Idle or ConnectionStatus.Disconnected)
            {
                SetupLogic.ReloadProfilesForWebAsync();
            }
            else
            {
                // The file is taken now, so what the client writes before the logout keeps the profiles.
                _settingsManager.Reload();
                _profilesNeedReload = true;
            }
        }

        public void ClearProfiles()
        {
            // Each profile is passed to RemoveProfileAsync in turn without awaiting the removals.
            foreach (var profile in _sessionCollection.Profiles)
            {
                SetupLogic.RemoveProfileAsync(profile);
            }
        }

        /// <summary>
        /// Clears both the secure storage and the settings manager; nothing is pushed to the UI
        /// here.
        /// </summary>
        public void WipeData()
        {
            Log.Debug("Wiping data");
            _secureStorage.Wipe();
            _settingsManager.Wipe();
        }

        /// <summary>
        /// Handles the UI's ready signal. A non-empty stored-settings blob is loaded into secure
        /// storage first, then AutoSaml and NoIntroMessage are copied back from the settings
        /// manager into AppSettings. OnReady and a state push follow. ShouldAutoLogin is set last,
        /// so those handlers still see its previous value.
        /// </summary>
        public void Ready(ReadyParams readyParams)
        {
            // Serializing the parameters is skipped unless debug logging is on.
            if (Log.IsDebugEnabled)
            {
                Log.Debug("NotifyOnReady with '" + Serializer.ToJson(readyParams) + "'");
            }
            Log.Trace("Received ready");
            if (!string.IsNullOrEmpty(readyParams.StoredSettingsBlob))
            {
                Log.Info("Received storage blob from the UI.");
                _secureStorage.SaveFromBlob(readyParams.StoredSettingsBlob);
                AppSettings.AutoSaml = _settingsManager.AutoSaml;
                AppSettings.NoIntroMessage = _settingsManager.NoIntroMessage;
                if (AppSettings.NoIntroMessage)
                {
                    // With the intro turned off, the portal banner counts as already shown in the
                    // session details currently in use.
                    SessionDetailsHandler.SessionDetails.PortalBannerShown = true;
                }
            }
            OnReady?.Invoke();
            SendCurrentState();
            ShouldAutoLogin = readyParams.AutoLogin;
        }

        /// <summary>
        /// These Set* toggles change AppSettings and then call UpdateSettings, which persists them
        /// and pushes state outside the service.
        /// </summary>
        public void SetAutoStart(bool autoStart)
        {
            AppSettings.AutoStart = autoStart;
            UpdateSettings(AppSettings);
        }

        public void SetAutoSaml(bool autoSaml)
        {
            AppSettings.AutoSaml = autoSaml;
            UpdateSettings(AppSettings);
        }
        public void SetPinCaching(bool pinCaching)
        {
            AppSettings.PinCaching = pinCaching;
            UpdateSettings(AppSettings);
        }
        /// <summary>
        /// Only switches the resource language; AppSettings is untouched and no state is pushed.
        /// </summary>
        public void SetLocale(string locale)
        {
            Log.Info($"Setting locale to {locale}.");
            Resources.I18NHelper.SetLanguageFromLocale(locale);
        }
        public void SetNoIntroMessage(bool noIntroMessage)
        {
            AppSettings.NoIntroMessage = noIntroMessage;
            UpdateSettings(AppSettings);
        }
        /// <summary>
        /// Locale, os, device id and browser go to the system information provider, and the host is
        /// kept in AppSettings.
        /// </summary>
        public void SetSystemInformation(string locale, string os, string version, string deviceId, object browser, string host)
        {
            Log.Info($"Setting system information to locale: {locale}, os: {os}, version: {version}, deviceId: {deviceId}");
            _systemInformationProvider.SetWebInformation(locale, os, deviceId, browser);
            AppSettings.BrowserHost = host;
        }

        public Task<string> SaveLogsAsync()
        {
            return _logPackageHandler.SaveLogsAsync();
        }

        public void PortalIntroductionShown()
        {
            SessionCollectionLogic.PortalBannerShown();
        }

        public void SendStoredSettings(string secureStorageBlob)
        {
            OnSendStoredSettings?.Invoke(secureStorageBlob);
        }

        /// <summary>
        /// Copies the four persisted flags into the settings manager. In the service it returns at
        /// once, so neither storing nor a state push happens there.
        /// </summary>
        private void UpdateSettings(AppSettings settings)
        {
            Log.Trace($"[NotifyOnSettingsUpdated]");
            if (_settingsManager.IsService)
            {
                // Settings are not stored in the service.
                return;
            }

            _settingsManager.AutoStart = settings.AutoStart;
            _settingsManager.AutoSaml = settings.AutoSaml;
            _settingsManager.PinCaching = settings.PinCaching;
            _settingsManager.NoIntroMessage = settings.NoIntroMessage;
            // Turning PIN caching off also drops any PIN already cached for a certificate-based
            // selected profile. For example, PinCaching false with a CertificateProvider selected
            // removes that certificate's PIN.
            if (!settings.PinCaching && _sessionCollection.SelectedProfile?.IdentityProvider is CertificateProvider provider)
            {
                provider.SecureCertificate.RemoveCertificatePin();
            }
            SendCurrentState();
        }

        private void NotifyOnSuspendOrResume()
        {
            Log.Trace($"[NotifyOnSuspendOrResume]");
            OnSuspendOrResume?.Invoke();
            SendCurrentState();
        }

        /// <summary>
        /// Marks the client as updating and pushes state before awaiting the update, so the UI
        /// shows progress during the call.
        /// </summary>
        public async Task<(bool, ErrorMessage)> StartUpdatingAsync()
        {
            AppSettings.UpdateClientData.IsClientUpdating = true;
            SendCurrentState();
            var (success, errorMessage) = await _versionUpdateLogic.StartUpdatingAsync();
            // On success IsClientUpdating stays true. Only a failure clears it, together with
            // storing the error text; a variant that installs no updates gives none.
            errorMessage ??= success ? null : new ErrorMessage(DisplayMessages.ClientUpdateStartError);
            // Example: success false with no message from the update logic gives the
            // ClientUpdateStartError text, HasError true and IsClientUpdating false. Success true
            // clears any earlier error.
            if (success)
            {
                AppSettings.UpdateClientData.HasError = false;
                AppSettings.UpdateClientData.ErrorMessage = null;
            }
            else
            {
                AppSettings.UpdateClientData.HasError = true;
                AppSettings.UpdateClientData.ErrorMessage = errorMessage.Message;
                AppSettings.UpdateClientData.IsClientUpdating = false;
            }
            SendCurrentState();
            return (success, errorMessage);
        }

        /// <summary>
        /// Ignores input without settings or without a collective identifier. Direct application
        /// arms auto-login first, then SetupLogic decides whether the user must approve. If
        /// approval is needed, a user action is added whose callback applies the configurations
        /// saved on disk; otherwise any pending approval action is removed.
        /// </summary>
        public async Task NotifyOnProfileConfigurationsUpdatedAsync(ProfileSettingsContract profileSettings, ConfiguringCollectiveIdentifier configuringCollectiveIdentifier, bool applyProfilesDirectly)
        {
            Log.Trace($"[NotifyOnProfileConfigurationReceived]");
            if (profileSettings == null)
            {
                Log.Debug("Empty profile configuration received. Disregarding.");
                return;
            }
            if (configuringCollectiveIdentifier == null)
            {
                Log.Warn("Not possible to configure profiles without collective identifier.");
                return;
            }
            if (applyProfilesDirectly)
            {
                ShouldAutoLogin = true;
            }
            bool awaitsApproval = SetupLogic.HandleProfileConfiguration(profileSettings, configuringCollectiveIdentifier, applyProfilesDirectly);
            if (awaitsApproval)
            {
                await SessionCollectionLogic.AddProfileConfigurationUserActionAsync(() => SetupLogic.ApplyProfileConfigurationsFromDiskAsync());
            }
            else
            {
                await SessionCollectionLogic.RemoveProfileConfigurationUserActionAsync().ConfigureAwait(false);
            }
            SendCurrentState();
        }

        /// <summary>
        /// Awaits the async event before pushing state, so the pushed state follows the handlers'
        /// work.
        /// </summary>
        private async Task NotifyOnPendingConsumerActionsUpdatedAsync()
        {
            Log.Trace($"[NotifyOnPendingConsumerActionsUpdated]");
            await AsyncEvent.InvokeAsync(OnPendingConsumerActionsUpdatedAsync).ConfigureAwait(false);
            SendCurrentState();
        }

        /// <summary>
        /// Without an instance, only the first subscriber gets the link, through DynamicInvoke with
        /// a null instance; with an instance, every subscriber is called.
        /// </summary>
        private void NotifyOnSendSamlLink(string url, Guid? instance)
        {
            Log.Trace($"[NotifyOnSendSamlLink]");
            if (!instance.HasValue)
            {
                OnSendSamlLink?.GetInvocationList().FirstOrDefault()?.DynamicInvoke(new object[]{ url, null });
            }
            else
            {
                OnSendSamlLink?.Invoke(url, instance);
            }
        }

        private void NotifyOnSendWeblink(string url)
        {
            Log.Trace($"[NotifyOnSendWeblink]");
            OnSendWeblink?.Invoke(url);
        }

        private void NotifyOnWebStatusUpdated()
        {
            OnWebStatusUpdated?.Invoke();
        }

        /// <summary>
        /// Writes the current session's extra log info into the temp directory if a session exists,
        /// and returns the active shortcut store or the default one.
        /// </summary>
        private AppShortcutStore HandleSaveLogs(string systemTempDir)
        {
            CurrentSessionLogic?.LogExtraInfo(systemTempDir);
            return AppShortcutStore;
        }
    }
}
