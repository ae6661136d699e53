using System.Text.Json.Serialization;

namespace Shared.Service.Configurator.Contracts;

/// <summary>
/// The configuration as it is stored, read back by "get-config". Passwords are never part of it.
/// </summary>
public class StoredConfigurationContract
{
	[JsonPropertyName("profileLink")]
	public string? ProfileLink { get; set; }

	[JsonPropertyName("username")]
	public string? Username { get; set; }

	[JsonPropertyName("authenticationCertificatePath")]
	public string? AuthenticationCertificatePath { get; set; }

	[JsonPropertyName("localComputerCertificateName")]
	public string? LocalComputerCertificateName { get; set; }

	[JsonPropertyName("logLevel")]
	public string? LogLevel { get; set; }
}
