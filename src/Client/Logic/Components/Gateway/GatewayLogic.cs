/*
 * Drives one gateway's control channel as a polled state machine. Each call to Process, once the
 * reconnect timer allows, creates a channel through the factory if none exists, then steps through
 * login, token updates and pending unreachable-site lists. Token provider and device-claims events
 * only set flags (_tokenAction, _hasIncomingTokenDuringRequest) that the next Process call acts
 * on. Request handlers are kept across calls until their result is collected, so one request can
 * span several polls. The listed exception types are caught in Process and turned into timer
 * changes, token refreshes or a forced re-login, and every caught path leaves IsConnected false.
 */
using System.Security.Cryptography.X509Certificates;
using Shared.Base.Exceptions;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ControlChannel;
using Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Extensions;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Gateway.Types;

namespace Shared.Client.Logic.Components.Gateway
{
	public class GatewayLogic: IGatewayLogic
	{
		private IControlChannelClient? _controlChannelClient;
		private IControlChannelRequestHandler? _loginRequestHandler;
		private IControlChannelRequestHandler? _updateTokensRequestHandler;
		/// <summary>
		/// While true, ProcessApis holds back the login until a fresh claims token arrives; it is
		/// cleared by HandleClaimsTokenUpdated, by a session-not-found error and by CleanUp.
		/// </summary>
		private bool _waitingClaimsTokenUpdate;
		/// <summary>
		/// Set by every token event and cleared when a login or update request is begun, so after a
		/// successful request it tells whether newer tokens still need sending.
		/// </summary>
		private bool _hasIncomingTokenDuringRequest;
		/// <summary>
		/// Remembers one ClaimsTokenInvalidException; Process clears it after any call that ends
		/// without an exception, so only two invalid-token exceptions in a row stop retries.
		/// </summary>
		private bool _invalidClaimsTokenDetected;
		/// <summary>
		/// Null means nothing is pending; an empty list is still sent, but without waiting for the
		/// unreachable-site timer.
		/// </summary>
		private IEnumerable<string>? _pendingUnreachableSites;
		private readonly ITokenProvider _tokenProvider;
		private readonly IDeviceClaimsTokenConsumer _deviceTokenConsumer;
		private readonly IControlChannelFactory _controlChannelFactory;
		private readonly RetryTimer _reconnectRetryTimer;
		private readonly RetryTimer _unreachableSiteTimer;
		private readonly string _siteId;
		private readonly string _debugName;
		/// <summary>
		/// Starts at Login so the first connected channel logs in before anything else is sent.
		/// </summary>
		private TokenActions _tokenAction = TokenActions.Login;
		/// <summary>
		/// Guards only DisposeControlChannel, so concurrent disposals cannot release the same
		/// client twice.
		/// </summary>
		private readonly object _controlChannelDisposeLock = new object();

		public GatewayLogic(
			string siteId,
			string gatewayName,
			string debugName,
			IControlChannelFactory controlChannelFactory,
			ITokenProvider tokenProvider,
			IDeviceClaimsTokenConsumer deviceTokenConsumer,
			RetryTimer increasingRetryTimer,
			RetryTimer unreachableSiteTimer
		)
		{
			_siteId = siteId;
			GatewayName = gatewayName;

			_debugName = debugName;
			_tokenProvider = tokenProvider;
			_controlChannelFactory = controlChannelFactory;
			_reconnectRetryTimer = increasingRetryTimer;
			_unreachableSiteTimer = unreachableSiteTimer;
			// These subscriptions are removed again in CleanUp; the handlers only set flags and
			// never touch the channel.
			_tokenProvider.OnClaimsTokenUpdated += HandleClaimsTokenUpdated;
			_tokenProvider.OnEntitlementTokensUpdated += HandleEntitlementTokensUpdatedAsync;

			_deviceTokenConsumer = deviceTokenConsumer;
			_deviceTokenConsumer.DeviceClaimsUpdated += HandleDeviceClaimsTokenUpdated;
		}

		private enum TokenActions
		{
			Nothing,
			Login,
			Update
		}

		public bool IsConnected { get; private set; }
		/// <summary>
		/// True while disconnected, while a login or token update is outstanding, or while an
		/// unreachable-site list is waiting to be sent.
		/// </summary>
		public bool NeedsUpdate => !IsConnected || _tokenAction != TokenActions.Nothing || _pendingUnreachableSites != null;
		public string GatewayName { get; }

		private void ChangeTimeoutBehavior(RetryTimer.Behavior behavior)
		{
			_reconnectRetryTimer.TimeoutBehavior = behavior;
		}

		/// <summary>
		/// Keeps the current channel; it only makes the next ProcessApis send a new login on it.
		/// </summary>
		public void ForceReconnect()
		{
			_tokenAction = TokenActions.Login;
		}

		/// <summary>
		/// Replaces any list not yet sent; the buffer is added only while the timer's behavior is
		/// Normal, the same behavior ProcessApis checks to choose between restarting the timer and
		/// waiting for its timeout.
		/// </summary>
		public void NotifySitesUnreachableUpdated(IEnumerable<string> siteNames)
		{
			_pendingUnreachableSites = siteNames;
			if (_unreachableSiteTimer.TimeoutBehavior == RetryTimer.Behavior.Normal)
			{
				_unreachableSiteTimer.AddTimeoutBuffer(3);
			}
		}

		/// <summary>
		/// Dropping the in-flight update handler makes its result ignored, so the next update is
		/// rebuilt with the new token; a pending Login is kept because a login already carries
		/// every token.
		/// </summary>
		private void NewTokenArrived()
		{
			_hasIncomingTokenDuringRequest = true;
			_updateTokensRequestHandler = null;
			if (_tokenAction != TokenActions.Login)
			{
				_tokenAction = TokenActions.Update;
			}
		}

		private void HandleClaimsTokenUpdated(AuthenticationData? authenticationData)
		{
			// A null update changes no flags, so a pending wait for a claims token continues.
			if (authenticationData == null)
			{
				return;
			}

			Log.Debug(_debugName.CreateCallerLog($@"New claims token [{(
							authenticationData.ClaimsToken.Info.TokenId
						)}] supplied. Will send it."));
			NewTokenArrived();
			// Clearing the wait lets ProcessApis send a login that was deferred after a refresh
			// request.
			_waitingClaimsTokenUpdate = false;
		}

		private Task HandleEntitlementTokensUpdatedAsync(AuthorizationData? authorizationData)
		{
			// Expired entitlement tokens are not pushed; the update is skipped entirely.
			if (_tokenProvider.EntitlementTokensValidity == TokenValidity.Expired)
			{
				return Task.CompletedTask;
			}

			Log.Debug(_debugName.CreateCallerLog(@"New entitlement token supplied. Will send it.")
			);
			NewTokenArrived();
			return Task.CompletedTask;
		}

		private void HandleDeviceClaimsTokenUpdated(DeviceClaimsToken? deviceClaimsToken)
		{
			// Device claims are sent only once entitlement tokens are neither Undefined nor
			// Expired.
			if (
				deviceClaimsToken == null || _tokenProvider.EntitlementTokensValidity
				is TokenValidity.Undefined
					or TokenValidity.Expired
			)
			{
				Log.Debug(_debugName.CreateCallerLog(
					@"Not updating device claims because tokens are not valid yet."));
				return;
			}

			Log.Debug(_debugName.CreateCallerLog(@"New device claims supplied. Will send it."));
			NewTokenArrived();
		}

		public void Dispose()
		{
			CleanUp();
		}

		/// <summary>
		/// After this no token events reach the instance and _tokenAction is Nothing, so
		/// NeedsUpdate depends only on IsConnected and pending sites.
		/// </summary>
		private void CleanUp()
		{
			DisposeControlChannel();
			_tokenProvider.OnClaimsTokenUpdated -= HandleClaimsTokenUpdated;
			_tokenProvider.OnEntitlementTokensUpdated -= HandleEntitlementTokensUpdatedAsync;
			_deviceTokenConsumer.DeviceClaimsUpdated -= HandleDeviceClaimsTokenUpdated;
			_waitingClaimsTokenUpdate = false;
			_tokenAction = TokenActions.Nothing;
		}

		/// <summary>
		/// Handlers are cleared even without a client, so a recreated channel always starts fresh
		/// requests; the factory is cleaned up before the client is disposed.
		/// </summary>
		private void DisposeControlChannel()
		{
			lock (_controlChannelDisposeLock)
			{
				_loginRequestHandler = null;
				_updateTokensRequestHandler = null;

				if (_controlChannelClient == null)
				{
					return;
				}

				Log.Debug(_debugName.CreateCallerLog(@"Disposing control channel client"));
				_controlChannelFactory.CleanUp();
				_controlChannelClient.Dispose();
				_controlChannelClient = null;
			}
		}

		/// <summary>
		/// Does nothing until the reconnect timer has timed out, and restarts it before working, so
		/// a failed attempt waits a full interval. A non-Failed result resets the timer;
		/// IsConnected becomes true only on Success with a Connected channel, while Continue and
		/// Aborted leave it unchanged.
		/// </summary>
		public void Process(Time currentTime)
		{
			if (!_reconnectRetryTimer.HasTimedOut(currentTime))
			{
				return;
			}

			try
			{
				_reconnectRetryTimer.RestartTimer(currentTime);
				var result = ProcessInternal(currentTime);
				// Reached only when ProcessInternal returns normally, so the invalid-claims flag
				// survives only across consecutive exceptions.
				_invalidClaimsTokenDetected = false;
				if (result != ProcessResult.Failed)
				{
					_reconnectRetryTimer.Reset();
					if (result == ProcessResult.Success)
					{
						if (_controlChannelClient?.Connection == Connection.Connected)
						{
							IsConnected = true;
						}
					}
					return;
				}
			}
			catch (ClaimsTokenInvalidException exception)
			{
				Log.Warn(_debugName.CreateCallerLog(
					$@"Could not process the claims token. Reason: {exception.Message}."));

				// A second invalid claims token in a row sets ForceNeverTimeout; nothing in this
				// class sets the reconnect timer back to another behavior.
				if (_invalidClaimsTokenDetected)
				{
					ChangeTimeoutBehavior(RetryTimer.Behavior.ForceNeverTimeout);
				}
				else
				{
					_invalidClaimsTokenDetected = true;
					Log.Warn(_debugName.CreateCallerLog(
						@"Will try to refresh claims token once."));

					// Only when the refresh is accepted is the login deferred until
					// HandleClaimsTokenUpdated supplies the new token.
					if (_tokenProvider.RefreshClaimsToken(exception.TokenId))
					{
						_tokenAction = TokenActions.Login;
						_waitingClaimsTokenUpdate = true;
					}
				}
			}
			catch (NewClaimsTokenRequiredException exception)
			{
				Log.Warn(_debugName.CreateCallerLog(
					$@"Rejected the claims token. Reason: {exception.Message}. Will try to refresh."));

				// Reset so the attempt with the new token is not delayed by the interval just
				// started.
				_reconnectRetryTimer.Reset();
				if (_tokenProvider.UpdateTokenId(exception.TokenId))
				{
					_tokenAction = TokenActions.Login;
					_waitingClaimsTokenUpdate = true;
				}
			}
			catch (NewEntitlementTokenRequiredException exception)
			{
				Log.Warn(_debugName.CreateCallerLog(
					$@"Rejected the entitlement token. Reason: '{exception.Message}."));
				_reconnectRetryTimer.Reset();

				// No Login is set here: the renewed entitlement token arrives through
				// HandleEntitlementTokensUpdatedAsync and is sent as an update.
				_tokenProvider.UpdateTokenId(exception.TokenId);
			}
			catch (ApiVersionIncompatibleException exception)
			{
				Log.Error(_debugName.CreateCallerLog(
					$@"Incompatible API version '{exception.Message}'."));
				ChangeTimeoutBehavior(RetryTimer.Behavior.ForceNeverTimeout);
			}
			catch (SessionNotFoundException)
			{
				Log.Warn(_debugName.CreateCallerLog(@"Session not found."));
				_reconnectRetryTimer.Reset();
				// Logs in again on the existing channel right away, without waiting for a new
				// claims token.
				_tokenAction = TokenActions.Login;
				_waitingClaimsTokenUpdate = false;
			}
			catch (IOException exception)
			{
				// These failures keep the restarted timer, so the next attempt waits a full
				// interval.
				Log.Warn(_debugName.CreateCallerLog(
					$@"Connection/request failed. Reason: '{exception.Message}'."));
			}
			catch (Exception exception) when (
				exception is InvalidDeviceClaimsException or OperationFailedException
			)
			{
				Log.Error(_debugName.CreateCallerLog(
					$@"Connection to failed due to '{exception.Message}'."));
			}

			// Every caught exception and every Failed result from ProcessInternal ends here.
			IsConnected = false;
		}

		/// <summary>
		/// Expired claims or entitlement tokens fail before the channel is touched; a Disconnected
		/// channel is disposed so the same call builds a new one.
		/// </summary>
		ProcessResult ProcessInternal(Time currentTime)
		{
			if (
				_tokenProvider.ClaimsTokenValidity == TokenValidity.Expired
				|| _tokenProvider.EntitlementTokensValidity == TokenValidity.Expired
			)
			{
				return ProcessResult.Failed;
			}

			if (_controlChannelClient is { Connection: Connection.Disconnected })
			{
				Log.Warn(
					_debugName.CreateCallerLog(@"Gateway connection is lost. Will reconnect.")
				);
				DisposeControlChannel();
				IsConnected = false;
			}

			if (_controlChannelClient != null)
			{
				return ProcessApis(currentTime);
			}

			Log.Info(_debugName.CreateCallerLog(@"Creating a new connection."));
			IControlChannelClient controlChannelClient;
			try
			{
				// The factory receives this instance; an IOException during creation turns into
				// Failed and a later retry.
				controlChannelClient = _controlChannelFactory.CreateControlChannelClient(this);
			}
			catch (IOException exception)
			{
				Log.Error(
					_debugName.CreateCallerLog($@"Connection problem with reason: {exception.Message}.")
				);
				return ProcessResult.Failed;
			}

			_controlChannelClient = controlChannelClient;
			// A new channel always begins with a fresh login, whatever requests or actions were
			// pending on the old one.
			_loginRequestHandler = null;
			_updateTokensRequestHandler = null;
			_tokenAction = TokenActions.Login;
			return ProcessApis(currentTime);
		}

		private bool ControlChannelConnected()
		{
			return _controlChannelClient?.Connection == Connection.Connected;
		}

		private ProcessResult ProcessApis(Time currentTime)
		{
			// A channel that is not yet Connected yields Success, but Process leaves IsConnected
			// false because it checks Connected itself.
			if (!ControlChannelConnected())
			{
				return ProcessResult.Success;
			}

			// Login result handling: Aborted returns with Login kept, Failed and Continue are
			// returned as they are, and only Success goes on to the token-update check.
			if (_tokenAction == TokenActions.Login && !_waitingClaimsTokenUpdate)

			{
				var result = HandleLoginRequest(_controlChannelClient!);
				if (result != ProcessResult.Aborted)
				{
					if (result == ProcessResult.Failed)
					{
						Log.Info(_debugName.CreateCallerLog(@"Rejected the login request."));
					}

					if (result != ProcessResult.Success)
					{
						return result;
					}

					Log.Info(_debugName.CreateCallerLog(@"Successfully logged in."));
				}
				else
				{
					// No login was sent, so the Login action stays for the renewed token.
					return result;
				}

				// Tokens that arrived while the login was in flight are sent as an update in this
				// same call.
				if (!_hasIncomingTokenDuringRequest)
				{
					_tokenAction = TokenActions.Nothing;
					return result;
				}

				_tokenAction = TokenActions.Update;
			}

			// Aborted here means there was no token to send, so the action falls through to
			// Nothing.
			if (_tokenAction == TokenActions.Update)
			{
				var result = HandleUpdateTokensRequest(_controlChannelClient!);
				if (result != ProcessResult.Aborted)
				{
					if (result == ProcessResult.Failed)
					{
						Log.Info(
							_debugName.CreateCallerLog(@"Rejected the update-tokens request.")
						);
					}

					if (result != ProcessResult.Success)
					{
						return result;
					}

					Log.Info(_debugName.CreateCallerLog(@"Successfully updated tokens."));
					// Newer tokens arrived during this request; NewTokenArrived already dropped
					// the handler and set Update, so the next call sends them.
					if (_hasIncomingTokenDuringRequest)
					{
						return ProcessResult.Continue;
					}
				}

				_tokenAction = TokenActions.Nothing;
			}

			// Unreachable sites go out only after all token work is done. A non-empty list first
			// restarts the timer while its behavior is Normal, and otherwise waits until the timer
			// has timed out; an empty list is sent at once.
			if (_pendingUnreachableSites != null && _tokenAction == TokenActions.Nothing)
			{
				if (_pendingUnreachableSites.Any())
				{
					if (_unreachableSiteTimer.TimeoutBehavior == RetryTimer.Behavior.Normal)
					{
						_unreachableSiteTimer.RestartTimer(currentTime);
						return ProcessResult.Success;
					}

					if (!_unreachableSiteTimer.HasTimedOut(currentTime))
					{
						return ProcessResult.Success;
					}
				}

				Log.Debug(_debugName.CreateCallerLog(
					$@"Sending unreachable sites {_pendingUnreachableSites.ToQuotedArrayString()}."));
				_controlChannelClient!.BeginSendUnreachableSites(_pendingUnreachableSites);
				_pendingUnreachableSites = null;
				// The timer is reset after each send so the next list starts its own wait.
				_unreachableSiteTimer.Reset();
			}

			return ProcessResult.Success;
		}

		private ProcessResult HandleLoginRequest(
			IControlChannelClient controlChannelClient
		)
		{
			// The expiry is compared with local DateTime.Now; an expired token triggers a renewal
			// and Aborted, so Login stays set for the renewed token.
			var et = _tokenProvider.GetEntitlementToken(_siteId)?.TokenInfo;
			if (et.HasValue && et.GetValueOrDefault().ExpirationTime < DateTime.Now)
			{
				Log.Warn(_debugName.CreateCallerLog(@"Entitlement Token has expired. Will renew."));
				_reconnectRetryTimer.Reset();
				_tokenProvider.UpdateTokenId(et.Value.TokenId);
				return ProcessResult.Aborted;
			}

			if (_loginRequestHandler == null)
			{
				_loginRequestHandler = CreateLoginRequest(controlChannelClient);
			}

			// Without a claims token no login is built, and this counts as Success, so ProcessApis
			// moves past the login phase.
			if (_loginRequestHandler == null)
			{
				return ProcessResult.Success;
			}

			// While the reply is pending the handler is kept and the next poll checks it again.
			if (!_loginRequestHandler.ResultCollected())
			{
				return ProcessResult.Continue;
			}

			var response = _loginRequestHandler;
			// Cleared before the result is read, so a rejected login is rebuilt as a new request
			// on a later call.
			_loginRequestHandler = null;
			if (!response.GetResult())
			{
				return ProcessResult.Failed;
			}

			return ProcessResult.Success;
		}

		private IControlChannelRequestHandler? CreateLoginRequest(
			IControlChannelClient controlChannelClient
		)
		{
			var claimsToken = _tokenProvider.ClaimsToken;
			var deviceToken = _deviceTokenConsumer.DeviceClaimsToken;
			var entitlementToken = _tokenProvider.GetEntitlementToken(_siteId);

			// A claims token is required; the device and entitlement tokens may be null.
			if (claimsToken == null)
			{
				_loginRequestHandler = null;
				return null;
			}

			Log.Info(_debugName.CreateCallerLog(@"Logging in."));
			// Cleared at send time so only tokens arriving after this request count as newer.
			_hasIncomingTokenDuringRequest = false;
			return controlChannelClient.BeginLogin(claimsToken, deviceToken, entitlementToken);
		}

		private ProcessResult HandleUpdateTokensRequest(
			IControlChannelClient controlChannelClient
		)
		{
			if (_updateTokensRequestHandler == null)
			{
				_updateTokensRequestHandler = CreateTokenUpdateRequest(controlChannelClient);
			}

			if (_updateTokensRequestHandler == null)
			{
				return ProcessResult.Aborted;
			}

			if (!_updateTokensRequestHandler.ResultCollected())
			{
				return ProcessResult.Continue;
			}

			var response = _updateTokensRequestHandler;
			_updateTokensRequestHandler = null;
			if (!response.GetResult())
			{
				return ProcessResult.Failed;
			}

			return ProcessResult.Success;
		}

		private IControlChannelRequestHandler? CreateTokenUpdateRequest(
			IControlChannelClient controlChannelClient
		)
		{
			// Expired tokens are left out, and a request is built only if at least one of the
			// three tokens remains.
			var claimsToken = _tokenProvider.ClaimsTokenValidity != TokenValidity.Expired
				? _tokenProvider.ClaimsToken
				: null;
			var deviceToken = _deviceTokenConsumer.DeviceClaimsToken;
			var entitlementToken = _tokenProvider.EntitlementTokensValidity
				!= TokenValidity.Expired
					? _tokenProvider.GetEntitlementToken(_siteId)
					: null;

			// All three null leads to a null handler, which HandleUpdateTokensRequest reports as
			// Aborted.
			if (claimsToken == null && deviceToken == null && entitlementToken == null)
			{
				_updateTokensRequestHandler = null;
				return null;
			}

			Log.Info(_debugName.CreateCallerLog(@"Updating tokens."));
			_hasIncomingTokenDuringRequest = false;
			return controlChannelClient.BeginUpdateTokens(claimsToken, deviceToken, entitlementToken);
		}
	}
}
