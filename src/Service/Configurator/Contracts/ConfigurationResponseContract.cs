/*
 * Overall success flag plus the per-parameter results ConfigureParser.ParseConfigureParams
 * produces.
 */
using System.Text.Json.Serialization;

namespace Shared.Service.Configurator.Contracts;

public class ConfigurationResponseContract
{
	[JsonPropertyName("success")]
	public bool Success { get; set; }

	[JsonPropertyName("results")]
	public List<ParseResultContract> Results { get; set; }
}
