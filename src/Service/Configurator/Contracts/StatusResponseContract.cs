/*
 * Reply of IServiceConfigHandler.GetStatus: a status text with optional lists of errors, per-site
 * details and extra information lines, any of which may be null.
 */
using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Service.Configurator.Contracts;

public class StatusResponseContract
{
	[JsonPropertyName("status")]
	public string? Status { get; set; }

	[JsonPropertyName("errors")]
	public List<string>? Errors { get; set; }

	[JsonPropertyName("siteDetails")]
	public List<SiteDetails>? SiteDetails { get; set; }

	[JsonPropertyName("extraInformation")]
	public List<string>? ExtraInformation { get; set; }
}
