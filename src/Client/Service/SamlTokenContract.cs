namespace Shared.Client.Service;

public class SamlTokenContract
{
    /// <summary>
    /// Wraps the SAMLResponse that SamlService received and passes to OnSamlTokenReceivedAsync.
    /// </summary>
    public string SAMLResponse { get; set; }
}
