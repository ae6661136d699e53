/*
 * Success flag with a message; RemoveConfig reports whether a configuration was removed.
 */
using System.Text.Json.Serialization;

namespace Shared.Service.Configurator.Contracts;

public class GenericContract
{
	[JsonPropertyName("success")]
	public bool Success { get; set; }

	[JsonPropertyName("message")]
	public string? Message { get; set; }
}
