using Shared.Client.App.Interfaces;
using Shared.Debug;
using Shared.Service.Configurator.Contracts;
using Shared.Utility.Url;

namespace Shared.Service.Configurator;

/// <summary>
/// Checks what a configurator sends, parameter by parameter, and stores the accepted ones through
/// the configurator manager. A refused parameter keeps its stored value.
/// </summary>
public class ConfigureParser
{
	private readonly IConfiguratorManager _configuratorManager;

	public ConfigureParser(IConfiguratorManager configuratorManager)
	{
		_configuratorManager = configuratorManager;
	}

	/// <summary>
	/// Without the authentication parameters only the profile link and the log level remain.
	/// </summary>
	public StoredConfigurationContract GetConfig(bool ignoreAuthenticationParameters)
	{
		var configuration = _configuratorManager.Configuration;
		if (ignoreAuthenticationParameters)
		{
			configuration.Username = null;
			configuration.AuthenticationCertificatePath = null;
			configuration.LocalComputerCertificateName = null;
		}
		return configuration;
	}

	public GenericContract RemoveConfig()
	{
		var removed = _configuratorManager.RemoveConfiguration();
		return new GenericContract
		{
			Success = removed,
			Message = removed ? "The configuration is removed." : "No configuration is stored."
		};
	}

	/// <summary>
	/// One result for each parameter given, in the contract's order.
	/// </summary>
	public List<ParseResultContract> ParseConfigureParams(ConfigurationContract config)
	{
		var parameters = ConfiguratorParams.ParseFromContract(config);
		var results = new List<ParseResultContract>();
		parameters.ControllerUrl = Check(results, "profileLink", parameters.ControllerUrl,
			link => EvsatixUrlValidator.IsSafeUrl(link) && new Uri(link).Host.Length > 0, "is not a profile link");
		parameters.Username = Check(results, "username", parameters.Username);
		parameters.Password = Check(results, "password", parameters.Password);
		parameters.AuthenticationCertificatePath = Check(results, "authenticationCertificatePath",
			parameters.AuthenticationCertificatePath, File.Exists, "names no file");
		parameters.AuthenticationCertificatePassword = Check(results, "authenticationCertificatePassword",
			parameters.AuthenticationCertificatePassword);
		parameters.LocalComputerCertificateName = Check(results, "localComputerCertificateName",
			parameters.LocalComputerCertificateName);
		if (Check(results, "logLevel", config.LogLevel,
			level => Enum.GetNames<LogLevel>().Contains(level.Trim(), StringComparer.OrdinalIgnoreCase), "is not a log level") == null)
		{
			parameters.LogLevel = null;
		}
		if (results.Count == 0)
		{
			results.Add(new ParseResultContract { Success = false, Response = "No configuration parameter was given." });
		}
		if (results.Exists(result => result.Success))
		{
			_configuratorManager.StoreConfiguration(parameters);
		}
		return results;
	}

	/// <summary>
	/// Adds the parameter's result and gives back the value to store, or null for none.
	/// </summary>
	private static string? Check(List<ParseResultContract> results, string name, string? value,
		Func<string, bool>? isValid = null, string? invalidReason = null)
	{
		if (value == null)
		{
			return null;
		}
		var refusal = string.IsNullOrWhiteSpace(value) ? "is empty"
			: isValid?.Invoke(value) == false ? invalidReason : null;
		results.Add(new ParseResultContract
		{
			Success = refusal == null,
			Response = refusal == null ? $"{name} is set." : $"{name} {refusal}."
		});
		return refusal == null ? value : null;
	}
}
