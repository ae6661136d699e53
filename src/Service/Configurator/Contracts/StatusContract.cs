/*
 * Status request body; ShowDetails is nullable, so requests may omit it.
 */
using System.Text.Json.Serialization;

namespace Shared.Service.Configurator.Contracts;

public class StatusContract
{
	[JsonPropertyName("showDetails")]
	public bool? ShowDetails { get; set; }
}
