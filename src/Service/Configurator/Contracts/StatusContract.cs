namespace Shared.Service.Configurator.Contracts;

public class StatusContract
{
	public bool? ShowDetails { get; set; }
}
