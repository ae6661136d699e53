namespace Shared.Client.Service;

public class SamlService
{
    public SamlService(bool autoAuth)
    {
    }

    public event Func<SamlTokenContract, Task>? OnSamlTokenReceivedAsync;
}
