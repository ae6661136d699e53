/*
 * Runs one profile's session as a state machine whose current SessionLogicState is held in
 * _internalState. CreateAsync starts in IdleState and moves to LoggingInState. Each ProcessAsync
 * tick first applies any state queued by Logout, then delegates to the current state, which calls
 * back into ProcessLoggingInAsync, ProcessSubLogicAsync or ProcessDisconnectingAsync.
 * PrepareStateAsync and DiscardStateAsync create and tear down the per-state sub-logics (login,
 * sites, VPN driver, device network, controller, user actions, client apps), which stay null
 * outside their states. Event handlers wired in the constructor feed token updates, policy
 * settings, idle tracking and collective failover back into this session and the shared
 * StatusProvider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Cryptography;
using Shared.Extensions;
using Shared.Client.App;
using Shared.Client.App.Configuration;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.Extensions;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.AutoUpdate.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Extensions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.VpnDriver;
using Shared.Client.Logic.Components.DeviceNetwork;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Factory;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Client.Vpn;
using Shared.Debug;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Session
{
	/// <summary>
	/// Owns one session for one Profile: the current and queued state objects, the sub-logics that
	/// exist only in some states, and handlers that stay subscribed from construction until
	/// DisposeAsync.
	/// </summary>
	public class SessionLogic : IStateLogic, ISessionLogic
	{
		private ControllerDefinedClientSettings _clientSettings;
		private string _helpUrl;
		private readonly StatusProvider _statusProvider;
		private readonly ITokenProvider _tokenProvider;
		private readonly DeviceClaimsHandler _deviceClaimsHandler;
		private readonly LoginLogicFactory _loginLogicFactory;
		private readonly ConnectedLogicFactory _connectedLogicFactory;
		private readonly IVersionUpdateLogic _versionUpdateLogic;
		private readonly ICertificateProvider _certificateProvider;
		private readonly ISettingsManager _settingsManager;
		private readonly ISecureStorage _secureStorage;
		private readonly IPlatformTools _platformTools;
		private readonly ClientType _clientType;
		private readonly ControllerLoginApi _controllerLoginApi;
		private readonly ControllerApi _controllerApi;
		private readonly LoginData _loginData;
		/// <summary>
		/// Guards _lastNetworkActivity, which HandleNetworkIdleStatus and PrepareStateAsync write
		/// and EvaluateIdleTimeoutAsync reads; DateTimeOffset is a multi-field struct, so the lock
		/// keeps a read from seeing a half-written value if these run on different threads.
		/// </summary>
		private readonly object _networkActivityLock = new object();
		private DateTimeOffset _lastNetworkActivity = DateTimeOffset.UtcNow;

		/// <summary>
		/// These sub-logics are created in PrepareStateAsync for LoggedInState and nulled in
		/// DiscardStateAsync, so any member touching them outside a logged-in session must
		/// null-check them.
		/// </summary>
		private VpnDriverLogic _vpnDriverLogic;
		private ControllerLogic _controllerLogic;
		private LoginLogic _loginLogic;
		private UserActionLifeCycleLogic _userActionLifeCycleLogic;
		private SitesLogic _sitesLogic;
		private SiteStatusProvider _siteStatusProvider;
		private IDeviceNetworkLogic _deviceNetworkLogic;
		private ClientAppLogic _clientAppLogic;
		/// <summary>
		/// Set by the public Logout and consumed on the next login pass and disconnect; the error
		/// message is cleared after one ProcessLoggingInAsync call so it is shown once.
		/// </summary>
		private ErrorMessage _logoutErrorMessage;
		private bool _removeCredentialsOnLogout;
		private bool _disposing;
		/// <summary>
		/// _queuedState is written by Logout and applied only at the start of the next
		/// ProcessAsync, so a logout never switches state in the middle of a processing tick.
		/// </summary>
		private SessionLogicState _internalState;
		private SessionLogicState _queuedState;

		/// <summary>
		/// Read from the current state object; Resume writes Connecting through this same object.
		/// </summary>
		public ConnectionStatus ConnectionStatus => _internalState.ConnectionStatus;

		public IActionCenter ActionCenter { get; }

		public SessionDetailsHandler SessionDetailsHandler { get; }

		/// <summary>
		/// False whenever no SiteStatusProvider exists, i.e. before LoggedInState is prepared or
		/// after DisconnectingState is discarded.
		/// </summary>
		public bool IsSuspended => _siteStatusProvider?.Suspended ?? false;

		public Profile Profile { get; }

		public DateTimeOffset UnavailableAt { get; set; }

		public Guid? RetryGuid { get; set; }

		public ControllerDefinedClientSettings ClientSettings
		{
			get => _clientSettings;
			// Every assignment pushes state to the UI, even when the value is unchanged.
			private set
			{
				Log.Debug($"New client settings from controller.");
				_clientSettings = value;
				_statusProvider.SendCurrentState();
			}
		}

		public string HelpUrl
		{
			get => _helpUrl;
			private set
			{
				_helpUrl = value;
				_statusProvider.SendCurrentState();
			}
		}

		/// <summary>
		/// Rebuilt on each read from the lowercase SHA-256 thumbprint of the CA certificate and the
		/// controller URL's host, so it tracks the current certificate rather than a cached one.
		/// </summary>
		private ConfiguringCollectiveIdentifier ConfiguringCollectiveIdentifier => new ConfiguringCollectiveIdentifier(
				_certificateProvider.CaCertificate.GetSha256ThumbprintLower(),
				_loginData.ControllerUrl.Url.Host);

		/// <summary>
		/// Working if the VPN driver is working; otherwise mirrors the sites logic, e.g. driver
		/// Idle and sites Working gives Working, while both Idle gives Idle.
		/// </summary>
		public LogicStatus Status
		{
			get
			{
				if (_vpnDriverLogic.Status == LogicStatus.Working)
				{
					return LogicStatus.Working;
				}

				if (_sitesLogic.Status != LogicStatus.Working)
				{
					return LogicStatus.Idle;
				}

				return LogicStatus.Working;
			}
		}

		public enum ConnectedSitesStatus { None, Partially, All };

		/// <summary>
		/// The constructor is private, so this is the only way to get an instance. The instance
		/// starts in IdleState and stays there if the transition to LoggingInState is rejected.
		/// </summary>
		public static async Task<SessionLogic> CreateAsync(
			ActionCenter actionCenter,
			Profile profile,
			ITokenProvider tokenProvider,
			DeviceClaimsHandler deviceClaimsHandler,
			LoginLogicFactory loginLogicFactory,
			ConnectedLogicFactory connectedLogicFactory,
			AppConfiguration appConfig,
			IVersionUpdateLogic versionUpdateLogic,
			StatusProvider statusProvider,
			SessionDetailsHandler sessionDetailsHandler,
			ICertificateProvider certificateProvider,
			ClientType clientType,
			ControllerApi controllerApi,
			ControllerLoginApi controllerLoginApi)
		{
			var instance = new SessionLogic(
				actionCenter,
				profile,
				tokenProvider,
				deviceClaimsHandler,
				loginLogicFactory,
				connectedLogicFactory,
				appConfig,
				versionUpdateLogic,
				statusProvider,
				sessionDetailsHandler,
				certificateProvider,
				clientType,
				controllerApi,
				controllerLoginApi);
			await instance.UpdateInternalStateAsync(new LoggingInState(instance));
			return instance;
		}

		/// <summary>
		/// Builds LoginData from the profile and subscribes every long-lived handler; DisposeAsync
		/// removes exactly the same set.
		/// </summary>
		private SessionLogic(
			ActionCenter actionCenter,
			Profile profile,
			ITokenProvider tokenProvider,
			DeviceClaimsHandler deviceClaimsHandler,
			LoginLogicFactory loginLogicFactory,
			ConnectedLogicFactory connectedLogicFactory,
			AppConfiguration appConfig,
			IVersionUpdateLogic versionUpdateLogic,
			StatusProvider statusProvider,
			SessionDetailsHandler sessionDetailsHandler,
			ICertificateProvider certificateProvider,
			ClientType clientType,
			ControllerApi controllerApi,
			ControllerLoginApi controllerLoginApi)
		{
			ActionCenter = actionCenter;
			_internalState = new IdleState(this);
			Profile = profile;
			_tokenProvider = tokenProvider;
			_deviceClaimsHandler = deviceClaimsHandler;
			_loginLogicFactory = loginLogicFactory;
			_connectedLogicFactory = connectedLogicFactory;
			_versionUpdateLogic = versionUpdateLogic;
			_statusProvider = statusProvider;
			_certificateProvider = certificateProvider;
			_settingsManager = appConfig.SettingsManager;
			_secureStorage = appConfig.SecureStorage;
			_platformTools = appConfig.PlatformTools;
			SessionDetailsHandler = sessionDetailsHandler;
			_clientType = clientType;
			_controllerApi = controllerApi;
			_controllerLoginApi = controllerLoginApi;
			_loginData = new LoginData
			{
				ControllerUrl = profile.ControllerUrl,
				IdentityProvider = profile.IdentityProvider,
			};

			ActionCenter.OnAppShortcutLaunchedAsync += HandleAppShortcutLaunchedAsync;
			ActionCenter.OnMessageOfTheDayConfirmed += _settingsManager.AddOrUpdateConfirmedMessageOfTheDay;

			tokenProvider.OnClaimsTokenUpdated += SessionDetailsHandler.OnNewClaimsToken;
			tokenProvider.OnClaimsTokenExpired += SessionDetailsHandler.OnClaimsTokenExpired;
			tokenProvider.OnEntitlementTokensUpdated += SessionDetailsHandler.OnNewEntitlementTokensAsync;
			// Two handlers share this event: the details handler stores the new entitlements and
			// this class applies policy, settings and auto-update from them.
			tokenProvider.OnEntitlementTokensUpdated += HandleEntitlementTokenUpdatedAsync;

			SessionDetailsHandler.OnSessionDetailsUpdated += HandleSessionDetailsUpdated;
			SessionDetailsHandler.OnSitesUnreachableUpdated += HandleSiteUnreachableUpdated;

			_controllerApi.OnForceProfileSettingsAsync += HandleForceProfileSettingsAsync;
			_controllerLoginApi.OnCollectiveFailoverTriggeredAsync += HandleOnCollectiveFailoverTriggeredAsync;
			_versionUpdateLogic.UpdateStateChangedAsync += HandleUpdateStateChangedAsync;

			_deviceClaimsHandler.DeviceClaimsNeedUpdate += HandleDeviceClaimsNeedUpdate;
		}

		/// <summary>
		/// Unsubscribes all constructor handlers first, so no event can reach a half-disposed
		/// session, then disposes whichever sub-logics currently exist.
		/// </summary>
		public async ValueTask DisposeAsync()
		{
			Log.Debug($"Begin dispose");

			// Disposing is set to true to avoid starting checking for update
			_disposing = true;

			// Deregister handlers
			ActionCenter.OnAppShortcutLaunchedAsync -= HandleAppShortcutLaunchedAsync;
			ActionCenter.OnMessageOfTheDayConfirmed -= _settingsManager.AddOrUpdateConfirmedMessageOfTheDay;

			_tokenProvider.OnClaimsTokenUpdated -= SessionDetailsHandler.OnNewClaimsToken;
			_tokenProvider.OnClaimsTokenExpired -= SessionDetailsHandler.OnClaimsTokenExpired;
			_tokenProvider.OnEntitlementTokensUpdated -= SessionDetailsHandler.OnNewEntitlementTokensAsync;
			_tokenProvider.OnEntitlementTokensUpdated -= HandleEntitlementTokenUpdatedAsync;

			SessionDetailsHandler.OnSessionDetailsUpdated -= HandleSessionDetailsUpdated;
			SessionDetailsHandler.OnSitesUnreachableUpdated -= HandleSiteUnreachableUpdated;

			_versionUpdateLogic.UpdateStateChangedAsync -= HandleUpdateStateChangedAsync;

			_deviceClaimsHandler.DeviceClaimsNeedUpdate -= HandleDeviceClaimsNeedUpdate;
			_controllerApi.OnForceProfileSettingsAsync -= HandleForceProfileSettingsAsync;
			_controllerLoginApi.OnCollectiveFailoverTriggeredAsync -= HandleOnCollectiveFailoverTriggeredAsync;
			// Done deregistering handlers

			// Clean up
			_logoutErrorMessage = null;

			// Each sub-logic is null-checked because which ones exist depends on the state the
			// session was in when disposed.
			if (_controllerLogic != null)
			{
				await _controllerLogic.DisposeAsync().ConfigureAwait(false);
			}

			if (_loginLogic != null)
			{
				await _loginLogic.DisposeAsync().ConfigureAwait(false);
			}

			if (_sitesLogic != null)
			{
				await _sitesLogic.DisposeAsync().ConfigureAwait(false);
			}

			_siteStatusProvider?.Dispose();
			_vpnDriverLogic?.Dispose();
			_controllerLoginApi.Dispose();

			Log.Debug($"Dispose finished");
		}

		/// <summary>
		/// Does nothing when disconnected. Otherwise it synchronizes against an empty site set with
		/// the changed flag set, so every site is dropped. Then the VPN driver and client apps are
		/// processed so they see the empty set, and the UI gets the empty site list.
		/// </summary>
		public async Task SuspendAsync(bool byPolicy = false)
		{
			// A disconnected session has no sites to drop, so suspending it is a no-op.
			if (ConnectionStatus.IsDisconnected())
			{
				return;
			}

			if (_siteStatusProvider != null)
			{
				// With this set, IsSuspended becomes true and ProcessSubLogicAsync stops after
				// device network processing until Resume clears it.
				_siteStatusProvider.Suspended = true;
			}

			// byPolicy is true when suspension comes from HandleNetworkSuspendAsync and false by
			// default for other callers.
			SessionDetailsHandler.Suspend(byPolicy);

			Time currentTime = Time.GetTimeInSecondsSinceStart();
			await _sitesLogic.SynchronizeSitesAsync(new Sites.Types.Sites(), true, currentTime).ConfigureAwait(false);
			ProcessVpnDriver(currentTime);
			await _clientAppLogic.ProcessAsync();
			UpdateAvailableSites();
		}

		public void ResetAllSitesDownTimeStamp()
		{
			_sitesLogic?.ResetAllSitesDownTimeStamp();
		}

		/// <summary>
		/// Moves the status back to Connecting, restarts the device-claim countdown and resumes
		/// session details; site config is reloaded only when a site status provider exists.
		/// </summary>
		public void Resume()
		{
			_internalState.ConnectionStatus = ConnectionStatus.Connecting;
			_controllerLogic.ResetDeviceClaimUpdateTimer();
			SessionDetailsHandler.Resume();
			if (_siteStatusProvider == null)
			{
				return;
			}

			_siteStatusProvider.Suspended = false;
			// Re-reading the site config lets the next ProcessSubLogicAsync see the sites again
			// after SuspendAsync synchronized an empty set.
			_siteStatusProvider.UpdateSiteConfig();
		}

		public void PortalBannerShown()
		{
			SessionDetailsHandler.OnPortalBannerShown();
		}

		/// <summary>
		/// The callback is wrapped as a consumable; before login it is parked in LoginData and run
		/// when LoggedInState creates the user action logic.
		/// </summary>
		public async Task HandleProfileConfigurationChangedAsync(Func<Task> applyProfileConfiguration)
		{
			var profileConfigurationUpdateConsumable = new ProfileConfigurationUpdateConsumable(applyProfileConfiguration);
			await AddConsumableAsync(profileConfigurationUpdateConsumable);
		}

		/// <summary>
		/// No-op when not logged in, since no user action logic exists to hold requests.
		/// </summary>
		public async Task AbortPendingUserActionsAsync(Type type)
		{
			if (_userActionLifeCycleLogic != null)
			{
				await _userActionLifeCycleLogic.RemoveRequestsAsync(type).ConfigureAwait(false);
			}
		}

		public ConnectedSitesStatus GetConnectedSites() => _sitesLogic.GetConnectedSites();

		/// <summary>
		/// Checks user idleness first, then, only if enabled by auth data, network idleness against
		/// the same limit. A suspended session is still evaluated even though it reports
		/// disconnected.
		/// </summary>
		public async Task EvaluateIdleTimeoutAsync(int userSecondsIdle, Time currentTime)
		{
			// The property pattern also matches null AuthenticationData, so a missing auth payload
			// or a timeout of zero or less disables idle checking.
			if (
				(ConnectionStatus.IsDisconnected() && !IsSuspended)
				|| _tokenProvider.AuthenticationData is not
				{
					InactivityTimeoutMinutes: > 0
				})
			{
				return;
			}

			// Minutes to seconds: a 15-minute policy gives 900, so 901 idle seconds triggers
			// sign-out while exactly 900 does not.
			int inactivityTimeout = _tokenProvider.AuthenticationData.InactivityTimeoutMinutes * 60;

			if (userSecondsIdle > inactivityTimeout)
			{
				Log.Info($"Signing out profile {Profile.Name} after user being inactive for {userSecondsIdle} seconds.");
				await IdleTimeoutLogoutAsync(currentTime);
				return;
			}

			if (!_tokenProvider.AuthenticationData.NetworkInactivityTimeoutEnabled)
			{
				return;
			}

			double networkIdleSeconds;
			// Elapsed time since the last activity the VPN driver reported, e.g. activity 1000
			// seconds ago against a 900-second limit signs out.
			lock (_networkActivityLock)
			{
				networkIdleSeconds = (DateTimeOffset.UtcNow - _lastNetworkActivity).TotalSeconds;
			}

			if (networkIdleSeconds > inactivityTimeout)
			{
				Log.Info($"Signing out profile {Profile.Name} after network traffic (to collective) being inactive " +
					$"for {networkIdleSeconds:F0} seconds.");
				await IdleTimeoutLogoutAsync(currentTime);
			}
		}

		/// <summary>
		/// Only records the logout; the transition happens on the next ProcessAsync. Calling it
		/// again before then overwrites both flags, so the last call wins.
		/// </summary>
		public void Logout(bool removeCredentials, ErrorMessage errorMessage = null)
		{
			Log.Debug($"Logout request with '{removeCredentials}'");
			_removeCredentialsOnLogout = removeCredentials;
			_logoutErrorMessage = errorMessage;
			_queuedState = new DisconnectingState(this);
		}

		/// <summary>
		/// Returns true when the controller answered and the token was not cancelled, false on
		/// cancellation or a failure with working DNS, and null when DNS also fails. Only the
		/// false-on-failure path stamps UnavailableAt.
		/// </summary>
		public async Task<bool?> IsControllerReachable(CancellationToken cancellationToken)
		{
			try
			{
				await Task.Run(() =>
				{
					// The first call initializes the controller connection for the profile's
					// identity provider; later calls only fetch that provider. Any exception from
					// either is treated as unreachable.
					if (!_controllerLoginApi.IsControllerInitialized())
					{
						// We first establish all connections and get the auth data so
						// that we know the IdP we are redirected to
						_controllerLoginApi.InitializeController(
							_loginData.ControllerUrl,
							null,
							_loginData.IdentityProvider.Name,
							null,
							out _,
							out _,
							out _);
					}
					else
					{
						_controllerApi.FetchIdentityProviderByName(_loginData.IdentityProvider.Name);
					}
				}, cancellationToken);
			}
			catch (Exception)
			{
				// A cancellation before Task.Run starts also throws and lands here, so it is
				// classified by the DNS check like any other failure.
				if (!await _controllerLoginApi.IsDnsResponsive())
				{
					Log.Info("Looks like a local network problem, will not try other profiles yet.");
					// default for bool? is null, meaning "unknown, local network" rather than
					// "controller down".
					return default;
				}

				UnavailableAt = DateTimeOffset.UtcNow;

				_controllerApi.CleanUp();
				return false;
			}

			if (cancellationToken.IsCancellationRequested)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tearing down LoggedInState only removes the controller and user action logic and
		/// detaches the idle callback; the VPN driver, sites, device network and client apps live
		/// on through DisconnectingState and are disposed when that state is discarded.
		/// </summary>
		public async Task DiscardStateAsync(IInternalState internalState)
		{
			Log.Debug("Discard state '" + internalState.PrintClassName() + "'");

			switch (internalState)
			{
				case LoggingInState:
					// Only the reference is cleared here; DisposeAsync and the ProcessAsync error
					// path are the places that call the login logic's DisposeAsync.
					_loginLogic = null;
					break;

				case LoggedInState:
					_controllerLogic.OnLogout -= Logout;
					_controllerLogic.OnCollectiveFailoverTriggeredAsync -= HandleOnCollectiveFailoverTriggeredAsync;
					_controllerLogic.OnRefreshSelectedProfile -= HandleRefreshSelectedProfile;
					if (_controllerLogic != null)
					{
						await _controllerLogic.DisposeAsync().ConfigureAwait(false);
					}
					_controllerLogic = null;

					await _userActionLifeCycleLogic.DisposeAsync().ConfigureAwait(false);
					_userActionLifeCycleLogic = null;

					_vpnDriverLogic.OnNetworkIdleStatus -= HandleNetworkIdleStatus;
					break;

				case DisconnectingState:
					_deviceNetworkLogic.OnSuspendAsync -= HandleNetworkSuspendAsync;
					_deviceNetworkLogic.OnResume -= HandleNetworkResume;
					_deviceNetworkLogic.OnIpAddressChange -= HandleIpAddressChange;
					_deviceNetworkLogic.Dispose();
					_deviceNetworkLogic = null;

					_vpnDriverLogic.Dispose();
					_vpnDriverLogic = null;

					_siteStatusProvider.Dispose();
					_siteStatusProvider = null;

					_sitesLogic.OnAllSitesUnavailableAsync -= HandleOnCollectiveFailoverTriggeredAsync;
					await _sitesLogic.DisposeAsync().ConfigureAwait(false);
					_sitesLogic = null;

					_clientAppLogic.Dispose();
					_clientAppLogic = null;
					break;
			}
		}

		/// <summary>
		/// Builds the sub-logics for the state being entered. For LoggedInState the order follows
		/// constructor dependencies: the site status provider first, then the user action logic
		/// before sites, client apps and controller, which all take it.
		/// </summary>
		public async Task PrepareStateAsync(IInternalState internalState)
		{
			Log.Debug("Prepare state '" + internalState.PrintClassName() + "'");

			switch (internalState)
			{
				case LoggingInState:
					_loginLogic = _loginLogicFactory.Create(
						_loginData,
						() => _statusProvider.ShouldAutoLogin,
						_clientType == ClientType.Sso);
					break;

				case LoggedInState:
					// SiteStatusProvider handles information about which sites are connected and not
					_siteStatusProvider = _connectedLogicFactory.CreateSiteStatusProvider(_loginData);

					// DeviceNetwork need to be continuously polled for network changes
					_deviceNetworkLogic = _connectedLogicFactory.CreateDeviceNetworkLogic(_siteStatusProvider);
					_deviceNetworkLogic.Initialize();

					// Network state changes callbacks
					_deviceNetworkLogic.OnSuspendAsync += HandleNetworkSuspendAsync;
					_deviceNetworkLogic.OnResume += HandleNetworkResume;
					_deviceNetworkLogic.OnIpAddressChange += HandleIpAddressChange;

					// VpnDriverLogic need to be continuously polled for profile settings that defines network config (routes, MTU etc)
					_vpnDriverLogic = _connectedLogicFactory.CreateVpnDriverLogic(_siteStatusProvider);
					_vpnDriverLogic.OnNetworkIdleStatus += HandleNetworkIdleStatus;
					// Restarting the clock here makes network idle timeout count from this login,
					// not from construction or a previous session.
					lock (_networkActivityLock)
					{
						_lastNetworkActivity = DateTimeOffset.UtcNow;
					}

					// Hold actions from plugins in action center until
					_userActionLifeCycleLogic = _connectedLogicFactory.CreateUserActionLifeCycleLogic(_loginData);
					// Runs any consumables that AddConsumableAsync parked in LoginData while no
					// user action logic existed.
					await _userActionLifeCycleLogic.ConsumeAsync(_loginData.Consumables);
					// A fallback session that should reconnect on token renewal gets a reconnect
					// request queued as soon as actions can be handled.
					if (_statusProvider.IsSessionFallback() && _statusProvider.SetupLogic.ShouldTryReconnectOnTokenRenewal())
					{
						await _userActionLifeCycleLogic.RequestNewInputAsync(new ReconnectFallbackProfileAction());
					}

					//SitesLogic, information about sites fetched from coordination service
					_sitesLogic = _connectedLogicFactory.CreateSitesLogic(_tokenProvider, _userActionLifeCycleLogic, _siteStatusProvider);
					_sitesLogic.OnAllSitesUnavailableAsync += HandleOnCollectiveFailoverTriggeredAsync;

					_clientAppLogic = _connectedLogicFactory.CreateClientAppLogic(_tokenProvider, _sitesLogic, _userActionLifeCycleLogic);
					// Entitlements already present at login are parsed immediately instead of
					// waiting for the next token update.
					_clientAppLogic.ParseEntitlementToken(_tokenProvider.AuthorizationData.SiteEntitlements);

					//Main ControllerLogic for all controller communication
					_controllerLogic = _connectedLogicFactory.CreateControllerLogic(
						_loginData,
						_userActionLifeCycleLogic,
						_siteStatusProvider);
					_controllerLogic.OnLogout += Logout;
					_controllerLogic.OnCollectiveFailoverTriggeredAsync += HandleOnCollectiveFailoverTriggeredAsync;
					_controllerLogic.OnRefreshSelectedProfile += HandleRefreshSelectedProfile;

					// Done last so every consumer of the site status provider is wired before the
					// first site config is loaded.
					_siteStatusProvider.UpdateSiteConfig();
					break;
			}
		}

		/// <summary>
		/// Controller-forced profile settings are always applied directly, unlike token-delivered
		/// settings where the client type decides.
		/// </summary>
		private async Task HandleForceProfileSettingsAsync(ProfileSettingsContract profileSettings)
		{
			await _statusProvider.NotifyOnProfileConfigurationsUpdatedAsync(
				profileSettings,
				ConfiguringCollectiveIdentifier,
				applyProfilesDirectly: true).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns true only for a fallback session that should reconnect; it then clears the
		/// group's unavailable timestamps so the preferred profile is eligible again and reselects
		/// it.
		/// </summary>
		private bool HandleRefreshSelectedProfile()
		{
			if (!_statusProvider.IsSessionFallback())
			{
				return false;
			}

			if (!_statusProvider.SetupLogic.ShouldTryReconnectOnTokenRenewal())
			{
				return false;
			}

			_statusProvider.SetupLogic.ResetAllUnavailableAtForCurrentProfileGroup();
			_statusProvider.SetupLogic.RefreshSelectedProfile();
			return true;
		}

		/// <summary>
		/// Overwrites entitlements.json in the given directory each call; the VPN driver adds its
		/// own info only while it exists.
		/// </summary>
		public void LogExtraInfo(string systemTempDir)
		{
			string serializedEntitlements = SessionDetailsHandler.GetEntitlementsContracts().ToJson(Serializer.IndentedJson);
			File.WriteAllText(Path.Combine(systemTempDir, "entitlements.json"), serializedEntitlements);
			_vpnDriverLogic?.LogExtraInfo();
		}

		/// <summary>
		/// The queue is cleared even if the transition is rejected, so a refused logout is not
		/// retried.
		/// </summary>
		private async Task UpdateToQueuedStateAsync()
		{
			if (_queuedState == null)
			{
				return;
			}

			Log.Debug($"Queued state '{_queuedState}' ({Profile.ToLogString()})");
			await UpdateInternalStateAsync(_queuedState);
			_queuedState = null;
		}

		/// <summary>
		/// The state object decides whether the move is allowed; on false nothing changes.
		/// _internalState is replaced only after DoTransitionAsync completes, so code run during
		/// the transition still sees the old state.
		/// </summary>
		private async Task UpdateInternalStateAsync(SessionLogicState newState)
		{
			if (!await _internalState.DoTransitionAsync(newState))
			{
				return;
			}

			Log.Info($"NewLogicState '{newState}', prev '{_internalState}' ({Profile.ToLogString()})");
			_internalState = newState;
		}

		/// <summary>
		/// Each site gets its description and entitlement count from its entitlement token looked
		/// up by site name; a site with no token gets a null description and a count of 0.
		/// </summary>
		private void UpdateAvailableSites()
		{
			var sites = _sitesLogic.GetSites();
			sites?.ForEach(site =>
			{
				EntitlementToken token = _tokenProvider.GetEntitlementToken(site.Name);
				site.Description = token?.SiteInfo.Description;
				site.EntitlementCount = token?.SiteEntitlements.Entitlements.Count ?? 0;
			});
			SessionDetailsHandler.UpdateSites(sites);
		}

		/// <summary>
		/// Drops tokens and unpauses the platform without touching state; ProcessDisconnectingAsync
		/// calls it for every disconnect.
		/// </summary>
		private void Logout()
		{
			Log.Info("Logging out from gateways and cleaning up.");

			_tokenProvider.CleanUp();
			_platformTools.Pause = false;

			Log.Info("Logout done.");
		}

		/// <summary>
		/// Removes the client certificate for this controller URL, stored credentials for the
		/// configured profile, and the OIDC refresh token keyed by identity provider name.
		/// </summary>
		private void ClearLoginSettings()
		{
			Log.Info("Removing VPN certificate.");
			_certificateProvider.RemoveClientCertificate(_loginData.ControllerUrl);
			Log.Info("Removing credentials.");
			_secureStorage.RemoveCredentials(_settingsManager.Profile);
			Log.Info("Removing OIDC refresh token.");
			_secureStorage.RemoveOidcRefreshToken(_loginData.IdentityProvider.Name);
		}

		private void HandleDeviceClaimsNeedUpdate()
		{
			// Restarts the device-claim countdown so the new claims are sent on a fresh cycle.
			_controllerLogic.ResetDeviceClaimUpdateTimer();
			// to force Entitlement token renewal by controller logic
			_tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
		}

		private async Task HandleNetworkSuspendAsync()
		{
			await SuspendAsync(true).ConfigureAwait(false);
		}

		private void HandleNetworkResume()
		{
			Resume();
		}

		/// <summary>
		/// An IP change restarts retry and device-claim timers and marks entitlements Expiring
		/// rather than Expired, so renewal is scheduled rather than forced as in
		/// HandleDeviceClaimsNeedUpdate.
		/// </summary>
		private void HandleIpAddressChange()
		{
			_controllerLogic.ResetRetryTimer();
			_controllerLogic.ResetDeviceClaimUpdateTimer();
			_tokenProvider.EntitlementTokensValidity = TokenValidity.Expiring;
		}

		/// <summary>
		/// Copies the update result into app settings and pushes it to the UI; any state other than
		/// Downloading or Error clears both flags, e.g. Error gives HasError true and IsDownloading
		/// false.
		/// </summary>
		private Task HandleUpdateStateChangedAsync(UpdateClientResult updateResult)
		{
			UpdateClientData updateData = _statusProvider.AppSettings.UpdateClientData;
			updateData.UpdateLink = updateResult.UpdateLink;
			updateData.IsUpgradableGnomeSoftware = updateResult.IsUpgradableGnomeSoftware;
			updateData.IsDownloading = updateResult.State == UpdateClientState.Downloading;
			updateData.HasError = updateResult.State == UpdateClientState.Error;
			_statusProvider.SendCurrentState();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Routes a consumable to the user action logic when logged in, otherwise parks it for
		/// PrepareStateAsync to replay.
		/// </summary>
		private async Task AddConsumableAsync(IConsumable consumable)
		{
			if (_userActionLifeCycleLogic == null)
			{
				// Action center is not ready yet, hold onto the action until it's ready.
				_loginData.Consumables.Add(consumable);
			}
			else
			{
				await _userActionLifeCycleLogic.ConsumeAsync(consumable);
			}
		}

		private async Task HandleAppShortcutLaunchedAsync(string uri, string source, bool succeeded)
		{
			// Only failed launches produce a consumable; successful ones need no user action.
			if (succeeded == false)
			{
				await AddConsumableAsync(new UnsupportedShortcutConsumable(source)).ConfigureAwait(false);
			}
		}

		private void HandleSessionDetailsUpdated()
		{
			_statusProvider.SendCurrentState();
		}

		private void HandleSiteUnreachableUpdated(List<string> fallbackSites, List<string> unreachableSites)
		{
			// Ignored when no sites logic exists, i.e. outside a logged-in session.
			_sitesLogic?.NotifySitesUnreachableUpdated(fallbackSites, unreachableSites);
		}

		/// <summary>
		/// Converts the driver's idle seconds into a timestamp: a report of 30 sets the last
		/// activity to 30 seconds before now, which EvaluateIdleTimeoutAsync compares with the
		/// timeout.
		/// </summary>
		private void HandleNetworkIdleStatus(uint secondsIdle)
		{
			lock (_networkActivityLock)
			{
				_lastNetworkActivity = DateTimeOffset.UtcNow - TimeSpan.FromSeconds(secondsIdle);
			}
		}

		private async Task IdleTimeoutLogoutAsync(Time currentTime)
		{
			// Credentials are kept only when the provider implements IRememberMe with RememberMe
			// set; any other provider has them removed.
			bool rememberMe = (Profile.IdentityProvider as IRememberMe)?.RememberMe ?? false;
			Logout(!rememberMe, new ErrorMessage(I18NHelper.Localize("Warning.SignOutAfterIdle")));

			// Make sure Logout is processed immediately even when suspended
			if (IsSuspended)
			{
				await ProcessAsync(currentTime);
			}
		}

		/// <summary>
		/// Applies everything carried by a new entitlement token: profile settings depending on
		/// client type, client settings and help URL, policy toggles, and finally a possible client
		/// update.
		/// </summary>
		private async Task HandleEntitlementTokenUpdatedAsync(AuthorizationData authorizationData)
		{
			// Restart retry timer count down, to give each coordination service 3 x RetryInterval seconds to respond
			_deviceNetworkLogic?.ResetTimeout();

			switch (_clientType)
			{
				// Disregard admin enforced settings for remote clients
				case ClientType.Web:
				case ClientType.Connector:
				case ClientType.Sso:
				{
					// Please note that we still accept user overwrites for config coming in through
					// profile UX
					if (authorizationData.ProfileSettings is { ControlledByAdmin: true })
					{
						Log.Info("Client type doesn't support profile configuration. Disregarding.");
					}
					break;
				}
				default:
				{
					// Send new config to UI regardless if the UI would actually have to apply that or not.
					bool enforce = (authorizationData.ProfileSettings is { Force: true } ||
									_clientType == ClientType.Headless);

					await _statusProvider.NotifyOnProfileConfigurationsUpdatedAsync(
						authorizationData.ProfileSettings,
						ConfiguringCollectiveIdentifier,
						enforce);
					break;
				}
			}

			// Process extra authentication data from server
			ClientSettings = _tokenProvider.AuthorizationData.ClientSettings;
			HelpUrl = _tokenProvider.AuthorizationData.HelpUrl;
			_settingsManager.UiControllerSettings = UiControllerSettingsContract.FromControllerSettings(ClientSettings);

			// Policy toggles apply only when client settings arrived and this process is not
			// running as a service.
			if (_clientSettings != null && !_settingsManager.IsService)
			{
				if (_clientSettings.KeepMeSignedIn == Toggle.Disabled)
				{
					Log.Info("Keep me signed in is disabled by Policy. Deleting persisted credentials if there are any.");
					_secureStorage.RemoveCredentials(_settingsManager.Profile);
				}

				// Toggles have three values: ControlledByUser leaves the user's choice, while
				// Enabled or Disabled overrides it.
				if (_clientSettings.SamlAutoSignIn != Toggle.ControlledByUser)
				{
					_statusProvider.SetAutoSaml(_clientSettings.SamlAutoSignIn == Toggle.Enabled);
				}

				if (_clientSettings.AutoStart != Toggle.ControlledByUser)
				{
					_statusProvider.SetAutoStart(_clientSettings.AutoStart == Toggle.Enabled);
				}
			}

			Log.Trace($"Client auto-update URL '{authorizationData.ClientUpdateUrl}'");
			// No update URL means no update to trigger.
			if (string.IsNullOrEmpty(authorizationData.ClientUpdateUrl))
			{
				return;
			}

			if (_disposing)
			{
				Log.Debug($"Skipping auto-update because disposing");
				return;
			}

			Log.Debug($"Found client update URL '{authorizationData.ClientUpdateUrl}'");
			// A failed trigger is only logged; the session continues.
			if (!await _versionUpdateLogic.TriggerVersionUpdateAsync(
				authorizationData.ClientUpdateUrl,
				authorizationData.ForceClientUpdate).ConfigureAwait(false))
			{
				Log.Warn("Failed to trigger client version update.");
			}
		}

		public void HandleConnectionStatusChanged()
		{
			_statusProvider.SendCurrentState();
		}

		/// <summary>
		/// Subscribed to the controller login API, controller logic and sites logic, so any of them
		/// can start failover. It acts only in profile groups, and only once the group's first
		/// unavailability is at least a minute old.
		/// </summary>
		private async Task HandleOnCollectiveFailoverTriggeredAsync()
		{
			if (!_statusProvider.IsProfileGroup)
			{
				return;
			}

			Log.Info("Collective failover triggered.");
			DateTimeOffset firstUnavailableAt = _statusProvider.GetFirstUnavailableAtInGroup();
			// Subtracting DateTimeOffset values compares UTC instants, so mixing Now here with
			// UtcNow elsewhere gives correct spans; e.g. first unavailable 30 seconds ago gives
			// 0.5 and returns.
			double minutesSinceFirstUnavailableAt = (DateTimeOffset.Now - firstUnavailableAt).TotalMinutes;
			if (minutesSinceFirstUnavailableAt < 1)
			{
				Log.Warn("All profiles are unavailable. Waiting until next retry.");
				return;
			}

			// Unable to reach any controller; if this is a local network problem, don't say that we can't reach any controller
			if (!await _controllerLoginApi.IsDnsResponsive().ConfigureAwait(false))
			{
				Log.Info("Looks like a local network problem, skipping failover.");
				return;
			}

			// Unable to reach any controller is interpreted to mean that the service is down
			UnavailableAt = DateTimeOffset.UtcNow;

			// Automatic login would make us reconnect to this profile
			_statusProvider.ShouldAutoLogin = true;
			_statusProvider.SetupLogic.RefreshSelectedProfile();
		}

		/// <summary>
		/// Queued states go first, so a Logout from the previous tick takes effect before this
		/// tick's processing. Only InvalidOperationException is caught, after which the controller
		/// and login logics are disposed; other exceptions reach the caller.
		/// </summary>
		public async Task ProcessAsync(Time currentTime)
		{
			await UpdateToQueuedStateAsync();
			try
			{
				await _internalState.ProcessAsync(currentTime);
			}
			catch (InvalidOperationException e)
			{
				Log.Warn($"InvalidOperationException in Session Process: {e.Message}");
				if (_controllerLogic != null)
				{
					await _controllerLogic.DisposeAsync().ConfigureAwait(false);
				}

				if (_loginLogic != null)
				{
					await _loginLogic.DisposeAsync().ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// True only when the first pending login action carries error code 402; false when there
		/// is no login action or it has no error message.
		/// </summary>
		public bool IsLicenseExpiredErrorMessage()
		{
			var loginAction = _statusProvider.GetPendingConsumerActions().FindFirstLoginAction();
			return loginAction?.ErrorMessage?.Code == 402;
		}

		public void ClearLoginErrorMessage()
		{
			var loginAction = _statusProvider.GetPendingConsumerActions().FindFirstLoginAction();
			// No-op when no login action is pending.
			loginAction?.RemoveErrorMessage();
		}

		internal async Task ProcessSubLogicAsync(Time currentTime)
		{
			// When the platform reports it should not run, nothing is processed, including device
			// network polling.
			if (!_platformTools.ShouldIBeRunning)
			{
				return;
			}

			// Network is polled even while suspended so a network change can still fire the resume
			// handler.
			await _deviceNetworkLogic.ProcessAsync(currentTime).ConfigureAwait(false);

			// Skip processing when suspended, but processing network logic before returning.
			if (IsSuspended)
			{
				return;
			}

			// User actions and controller run before the VPN driver; then sites sync, so client
			// apps and the UI site list see this tick's sites.
			await _userActionLifeCycleLogic.ProcessAsync();
			await _controllerLogic.ProcessAsync(currentTime);
			ProcessVpnDriver(currentTime);

			// Returns whether site settings changed since the last call and outputs the sites to
			// connect to.
			bool connectingSitesSettingsChanged = _siteStatusProvider.GetSitesOnChange(out Sites.Types.Sites connectingSites);
			await _sitesLogic.SynchronizeSitesAsync(connectingSites, connectingSitesSettingsChanged, currentTime).ConfigureAwait(false);
			await _clientAppLogic.ProcessAsync();
			UpdateAvailableSites();
		}

		/// <summary>
		/// An incompatible driver is only logged and the session stays up; a driver malfunction
		/// queues a logout that keeps credentials and carries the error text to the next login
		/// screen.
		/// </summary>
		private void ProcessVpnDriver(Time currentTime)
		{
			try
			{
				_vpnDriverLogic.Process(currentTime);
			}
			catch (ApiVersionIncompatibleException e)
			{
				// This is an installation incompatibility and must be fixed before we can run
				// properly in tunneling mode.
				Log.Error($"Incompatible TUN driver detected. Details: {e.Message}");
			}
			catch (VpnDriverMalfunctionException e)
			{
				Log.Error($"Error in TUN driver. Error: {e.Message}");
				Logout(false, new ErrorMessage(e.Message));
			}
		}

		/// <summary>
		/// Passes the last logout error and credential flag to the login logic, then clears the
		/// error so it is shown only once. When login finishes the session moves to LoggedInState
		/// and runs a first full processing pass in the same tick.
		/// </summary>
		internal async Task ProcessLoggingInAsync(Time currentTime)
		{
			bool loginDone = await _loginLogic.ProcessAsync(_logoutErrorMessage, _removeCredentialsOnLogout, currentTime);
			_logoutErrorMessage = null;

			if (!loginDone)
			{
				return;
			}

			Log.Debug("Login finished.");
			await UpdateInternalStateAsync(new LoggedInState(
				this,
				_settingsManager.TimeoutSettings.ConnectingStatusTimeout));

			// Device network and VPN driver run here and again inside ProcessSubLogicAsync unless
			// that call returns early.
			if (_deviceNetworkLogic != null)
			{
				await _deviceNetworkLogic.ProcessAsync(currentTime).ConfigureAwait(false);
			}

			ProcessVpnDriver(currentTime);
			await ProcessSubLogicAsync(currentTime);
		}

		/// <summary>
		/// Resets the session for a new login: optionally wipes stored credentials, clears tokens,
		/// action center and session details, reapplies profile configuration from disk, then
		/// returns to LoggingInState and reselects the profile.
		/// </summary>
		internal async Task ProcessDisconnectingAsync()
		{
			// Remove any token and cookies
			Log.Info("Disconnecting.");
			// Only a credential-removing logout wipes certificate, credentials, refresh token,
			// cookies, remember-me and the certificate pin; an ordinary logout keeps them for the
			// next sign-in.
			if (_removeCredentialsOnLogout)
			{
				ClearLoginSettings();
				_platformTools.ClearCookies();

				_statusProvider.AppSettings.Setup.ClearRememberMe();
				(Profile.IdentityProvider as IdentityProviders.CertificateProvider)?.SecureCertificate.RemoveCertificatePin();
			}

			Logout();

			// Carries the policy's KeepMeSignedIn value into the next login, since ClientSettings
			// are not refreshed until a new token arrives.
			_loginData.ForceKeepMeSignedIn = ClientSettings?.KeepMeSignedIn;
			await ActionCenter.CleanUpAsync().ConfigureAwait(false);

			// Clean up portal banner and other states by tokenProvider
			SessionDetailsHandler.CleanUp();

			// Apply disk profile configurations
			await _statusProvider.SetupLogic.ApplyProfileConfigurationsFromDiskAsync().ConfigureAwait(false);

			// Restart authentication process
			await UpdateInternalStateAsync(new LoggingInState(this));

			// auto login is not applicable when disconnected
			_statusProvider.ShouldAutoLogin = false;

			// Don't carry over timeout by observing fallback collective, because
			// a new login attempt is expected when disconnected.
			_statusProvider.SetupLogic.ResetAllUnavailableAtForCurrentProfileGroup();

			// Select effective profile when disconnecting
			_statusProvider.SetupLogic.RefreshSelectedProfile();

			// Logs the state after the transition, which stays Disconnecting if the move to
			// LoggingInState was rejected.
			Log.Debug($"Disconnect complete, internal state '{_internalState}'");
		}
	}
}
