namespace Shared.Service.Configurator.Contracts;

public class GenericContract
{
	public bool Success { get; set; }
	public string? Message { get; set; }
}
