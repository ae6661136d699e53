using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;
using Shared.Extensions;
using Shared.Service.Exceptions;

namespace Shared.Service;

/// <summary>
/// Class to handle the logout and reconnection on the service/headless.
/// This is to handle the front-end logic for the same.
/// </summary>
public class ServiceUiHandler : ServiceConfigHandler, IDisposable
{
	private readonly StatusProvider _statusProvider;
	private readonly IConfiguratorManager _configurationManager;
	private readonly IPlatformTools _platformTools;
	private readonly BlockingTimeout _timeout = new BlockingTimeout(60000);
	private string _lastError;
	private bool _newConfigReceived;
	private bool _stopRunning;

	public ServiceUiHandler(StatusProvider statusProvider, IConfiguratorManager configurationManager, IPlatformTools platformTools)
		: base(statusProvider)
	{
		_statusProvider = statusProvider;
		_configurationManager = configurationManager;
		_platformTools = platformTools;
		NetworkChange.NetworkAddressChanged += HandleNetworkAddressChanged;
		_statusProvider.OnPendingConsumerActionsUpdatedAsync += ConsumerActionsUpdatedAsync;
		_statusProvider.OnSuspendOrResume += HandleSuspendOrResume;
		_statusProvider.SetupLogic.OnInitializeSetupResult += HandleInitializeSetupResult;
	}

	public override bool Suspended => !_platformTools.ShouldIBeRunning;

	public void Dispose()
	{
		_stopRunning = true;
		NetworkChange.NetworkAddressChanged -= HandleNetworkAddressChanged;
		_statusProvider.OnPendingConsumerActionsUpdatedAsync -= ConsumerActionsUpdatedAsync;
		_statusProvider.OnSuspendOrResume -= HandleSuspendOrResume;
		_statusProvider.SetupLogic.OnInitializeSetupResult -= HandleInitializeSetupResult;
		_timeout.Dispose();
	}


	/// <summary>
	/// Method is called when a reconfigure request is done.
	/// </summary>
	/// <returns>A task, representing the reload.</returns>
	public override Task ReloadAsync()
	{
		Log.Info("Reloading configuration.");
		_configurationManager.ReloadConfiguration();
		_lastError = null;
		_newConfigReceived = true;
		// Clear profile state so the next login starts anew.
		_statusProvider.ProfilesControlledByAdminCollectives = [];
		_statusProvider.ClearProfiles();
		_statusProvider.SetupLogic.RetrieveSetupAsync();
		// Reset the blocking timeout so any in-flight timeout from a prior session is invalidated.
		_timeout.Cancel();
		_timeout.Reset();
		return Task.CompletedTask;
	}

	protected override string GetConnectionStatus()
	{
		if (Suspended)
		{
			return "Suspended. Full Client is currently connected.";
		}

		var connectionStatus = _statusProvider.ConnectionStatus;

		return connectionStatus switch
		{
			ConnectionStatus.Idle when _newConfigReceived => "Applying new config",
			ConnectionStatus.Idle => "Waiting for configuration",
			ConnectionStatus.NoneConnected => "Connected to 0 gateways.",
			ConnectionStatus.PartiallyConnected => "Connected to some gateways but not all.",
			_ => _statusProvider.Suspended
				? "Suspended on this network due to administrative policies"
				: connectionStatus.ToString()
		};
	}

	public void RequestLogout()
	{
		var status = _statusProvider.ConnectionStatus;
		if (status == ConnectionStatus.None || status == ConnectionStatus.Disconnecting)
		{
			return;
		}

		_statusProvider.Logout(false);
	}

	protected override string GetError()
	{
		return (_newConfigReceived) ? null : _lastError;
	}

	private void HandleInitializeSetupResult(string errorMessage)
	{
		_lastError = errorMessage;
		_newConfigReceived = false;
	}

	private async Task ConsumerActionsUpdatedAsync()
	{
		var actions = _statusProvider.GetPendingConsumerActions();
		
		if (actions == null || actions.Count == 0)
		{
			return;
		}
		// the ui can only handle one login action at a time.
		if (actions.First() is ILoginAction loginAction)
		{
			await HandleLoginActionAsync(loginAction).ConfigureAwait(false);
		}
		// always handle certificate and configuration renewal actions: a certificate renewal
		// without an error is submitted automatically; a failed one, or a credentials renewal
		// (which carries no password here), logs out so the configuration signs in again.
		foreach (var action in actions.Where(action => action is RenewCertificateAction or RenewCredentialsAction))
		{
			if (action is RenewCertificateAction && !action.ErrorMessage.HasError())
			{
				await action.SubmitAsync().ConfigureAwait(false);
			}
			else
			{
				_statusProvider.Logout(false);
			}
		}
	}

	private void HandleSuspendOrResume()
	{
		if (_statusProvider.ConnectionStatus != ConnectionStatus.None)
		{
			_lastError = null;
			_newConfigReceived = false;
		}
		_timeout.Reset(); // Invalidate timeout "timer"
	}

	private async Task HandleLoginActionAsync(ILoginAction loginAction)
	{
		if (loginAction.Authenticating || _stopRunning)
		{
			Log.Debug("Nothing to do");
			return;
		}
		_lastError = (loginAction.ErrorMessage)?.Message;
		
		try
		{
			if (_lastError == null)
			{
				await loginAction.ServiceResponseAsync(_configurationManager).ConfigureAwait(false);
				return;
			}
		}
		catch (ProviderNotSupportedException e)
		{
			Log.Warn(e.Message);
			_lastError = e.Message;
		}
		
		try
		{
			_newConfigReceived = false;
			_timeout.Timeout();
		}
		catch (OperationCanceledException)
		{
			Log.Debug("Timeout was cancelled");
			if (_stopRunning)
			{
				return;
			}
		}
		await loginAction.SubmitWithLinksAsync(true).ConfigureAwait(false);
	}

	private void HandleNetworkAddressChanged(object sender, EventArgs eventArgs)
	{
		_timeout.Cancel();
		_timeout.Reset();
	}
}
