/*
 * Holds controller link, credentials, certificate settings and an optional log level as a plain
 * value struct, built from a received configuration contract by ParseFromContract.
 */
using Shared.Debug;
using Shared.Extensions;
using Shared.Service.Configurator.Contracts;

namespace Shared.Service.Configurator;

public struct ConfiguratorParams
{
	public string ControllerUrl;
	public string Username;
	public string Password;
	public string AuthenticationCertificatePath;
	public string AuthenticationCertificatePassword;
	public string LocalComputerCertificateName;
	public LogLevel? LogLevel;
	
	/// <summary>
	/// Copies each contract field one to one, except that ProfileLink becomes ControllerUrl; a null
	/// contract LogLevel stays null instead of taking a default.
	/// </summary>
	public static ConfiguratorParams ParseFromContract(ConfigurationContract contract)
	{
		return new ConfiguratorParams
		{
			ControllerUrl = contract.ProfileLink,
			Password = contract.Password,
			Username = contract.Username,
			AuthenticationCertificatePath = contract.AuthenticationCertificatePath,
			AuthenticationCertificatePassword = contract.AuthenticationCertificatePassword,
			LocalComputerCertificateName = contract.LocalComputerCertificateName,
			LogLevel = contract.LogLevel?.ToLogLevel()
		};
	}
}
