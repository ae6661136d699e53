namespace Shared.Service.Configurator.Contracts;

public class ConfigurationContract
{
	public string? ProfileLink { get; set; }
	public string? Username { get; set; }
	public string? Password { get; set; }
	public string? AuthenticationCertificatePath { get; set; }
	public string? AuthenticationCertificatePassword { get; set; }
	public string? LocalComputerCertificateName { get; set; }
	public string? LogLevel { get; set; }
}
