/*
 * JSON body of a configure request; every field may be left out, and ConfigureParser refuses blank
 * values with "is empty".
 */
using System.Text.Json.Serialization;

namespace Shared.Service.Configurator.Contracts;

public class ConfigurationContract
{
	/// <summary>
	/// ConfigureParser checks it under the name "profileLink" as a URL with a non-empty host.
	/// </summary>
	[JsonPropertyName("profileLink")]
	public string? ProfileLink { get; set; }

	[JsonPropertyName("username")]
	public string? Username { get; set; }

	[JsonPropertyName("password")]
	public string? Password { get; set; }

	[JsonPropertyName("authenticationCertificatePath")]
	public string? AuthenticationCertificatePath { get; set; }

	[JsonPropertyName("authenticationCertificatePassword")]
	public string? AuthenticationCertificatePassword { get; set; }

	[JsonPropertyName("localComputerCertificateName")]
	public string? LocalComputerCertificateName { get; set; }

	/// <summary>
	/// Accepted when it matches a LogLevel name, ignoring case and surrounding spaces.
	/// </summary>
	[JsonPropertyName("logLevel")]
	public string? LogLevel { get; set; }
}
