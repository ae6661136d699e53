/*
 * Exposes configuration commands over JSON-RPC: reading, removing and sending config, reloading,
 * status queries and logout. Config changes go through the ConfigureParser, then
 * ReloadServiceAsync has the config handler reload and afterwards calls the derived class's
 * Logout, so remove-config, send-config and request-reload each end with a reload followed by a
 * logout. Status calls are passed straight to the config handler. While the handler reports
 * Suspended, the remove, send and reload replies carry a note that changes wait for the headless
 * client to resume.
 */
using System;
using System.Threading.Tasks;
using Shared.Debug;
using Shared.Extensions;
using Shared.Service.Configurator;
using Shared.Service.Configurator.Contracts;
using Shared.Service.Interfaces;
using Shared.Utility.Json;
using StreamJsonRpc;

namespace Shared.Service;

public abstract class ConfiguratorJsonRpcService
{
	private const string SuspendedMessage =
		"Client is suspended due to Full Client currently running. Changes will apply when the headless client resumes.";
	private readonly ConfigureParser _configureParser;
	private readonly IServiceConfigHandler _configHandler;
	
	/// <summary>
	/// Passed to the parser's GetConfig on each get-config call; nothing here sets it, so it stays
	/// false unless a derived class sets it.
	/// </summary>
	protected bool IgnoreAuthenticationParameters;

	protected ConfiguratorJsonRpcService(ConfigureParser configureParser, IServiceConfigHandler configHandler)
	{
		_configureParser = configureParser;
		_configHandler = configHandler;
	}
	
	[JsonRpcMethod("get-config")]
	public StoredConfigurationContract GetConfig()
	{
		Log.Info("Received get config request");
		return _configureParser.GetConfig(IgnoreAuthenticationParameters);
	}
	
	[JsonRpcMethod("remove-config")]
	public async Task<GenericContract> RemoveConfig()
	{
		Log.Info("Received request to remove config");
		var result = _configureParser.RemoveConfig();
		if (_configHandler.Suspended)
		{
			result.Message = SuspendedMessage;
		}
		await ReloadServiceAsync().ConfigureAwait(false);
		return result;
	}
	
	[JsonRpcMethod("send-config", UseSingleObjectParameterDeserialization = true)]
	public async Task<ConfigurationResponseContract> SendConfig(ConfigurationContract config)
	{
		// Secrets are masked for the log only: a 40-character profile link logs its first 10
		// characters plus "...", and present passwords log as "***". The originals are put back
		// before parsing, so the parser sees the real values.
		var profileLink = config.ProfileLink;
		var password = config.Password;
		var certificatePassword = config.AuthenticationCertificatePassword;
		if (profileLink != null)
		{
			config.ProfileLink = profileLink[..(profileLink.Length / 4)] + "...";
		}
		config.Password = password == null ? null : "***";
		config.AuthenticationCertificatePassword = certificatePassword == null ? null : "***";
		Log.Info($"Received requested configuration '{config.ToJson()}'");
		config.ProfileLink = profileLink;
		config.Password = password;
		config.AuthenticationCertificatePassword = certificatePassword;
		var results = _configureParser.ParseConfigureParams(config);
		// Reload and logout run after parsing whatever the parse outcome, so a config that partly
		// failed still triggers them.
		await ReloadServiceAsync().ConfigureAwait(false);
		// Success means at least one parse result succeeded; an empty result list gives false and
		// adds no apply message.
		var success = results.Exists(result => result.Success);
		if (success)
		{
			results.Add(new ParseResultContract
			{
				Success = true,
				Response = "The client is going to apply the new configuration. Check client status to see the result."
			});
		}

		if (_configHandler.Suspended)
		{
			results.Add(new ParseResultContract
			{
				Success = true,
				Response = SuspendedMessage
			});
		}
		
		return new ConfigurationResponseContract { Success = success, Results = results };
	}

	[JsonRpcMethod("request-reload")]
	public async Task<GenericContract> RequestReload()
	{
		Log.Info($"Received reload request");
		await ReloadServiceAsync().ConfigureAwait(false);
		return new GenericContract { Success = true, Message = _configHandler.Suspended ? SuspendedMessage : null };
	}
	
	/// <summary>
	/// Awaits the handler reload first and only then calls Logout.
	/// </summary>
	private async Task ReloadServiceAsync()
	{
		await _configHandler.ReloadAsync().ConfigureAwait(false);
		Logout();
	}

	[JsonRpcMethod("get-status")]
	public StatusResponseContract GetStatus()
	{
		return _configHandler.GetStatus(null); //no contract
	}
	
	/// <summary>
	/// Same RPC name as the parameterless overload, which passes null; the handler treats a null
	/// contract as asking for site details.
	/// </summary>
	[JsonRpcMethod("get-status", UseSingleObjectParameterDeserialization = true)]
	public StatusResponseContract GetStatus(StatusContract statusContract)
	{
		Log.Debug($"Received requested status '{statusContract?.ToJson()}'"); 
		return _configHandler.GetStatus(statusContract);
    }
	
	/// <summary>
	/// Registered as the logout RPC method and also called after every reload; derived classes
	/// decide what logging out does.
	/// </summary>
	[JsonRpcMethod("logout")]
	protected abstract void Logout();
}
