using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Service.Configurator.Contracts;

public class StatusResponseContract
{
	public string? Status { get; set; }
	public List<string>? Errors { get; set; }
	public List<SiteDetails>? SiteDetails { get; set; }
	public List<string>? ExtraInformation { get; set; }
}
