/*
 * One parameter's outcome; Response reads like "username is set." or "password is empty."
 */
using System.Text.Json.Serialization;

namespace Shared.Service.Configurator.Contracts;

public class ParseResultContract
{
	[JsonPropertyName("success")]
	public bool Success { get; set; }

	[JsonPropertyName("response")]
	public string? Response { get; set; }
}
