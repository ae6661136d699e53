namespace Shared.Client.Service;

public class OidcService
{
    public OidcService(bool autoAuth)
    {
    }

    public event Func<string, Task>? OnAuthCodeReceivedAsync;
}
