namespace Shared.Service.Configurator.Contracts;

public class ParseResultContract
{
	public bool Success { get; set; }
	public string? Response { get; set; }
}
