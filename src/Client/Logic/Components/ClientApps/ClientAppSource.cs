using Shared.Client.Logic.Components.ClientApps.Interfaces;

namespace Shared.Client.Logic.Components.ClientApps;

public class ClientAppSource : IClientAppSourceProvider
{
    public event Action<string>? OnSourceChanged;
}
