using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Contracts;

namespace Shared.Client.Logic.Components.ClientApps;

/// <summary>
/// The apps one site's gateway announced with "app-update", by name.
/// </summary>
public class ClientAppSource : IClientAppSourceProvider
{
    private readonly string _siteId;

    public ClientAppSource(string siteId)
    {
        _siteId = siteId;
    }

    public event Action<string>? OnSourceChanged;

    public IReadOnlyDictionary<string, AppContract> Apps { get; private set; } = new Dictionary<string, AppContract>();

    /// <summary>
    /// Null clears the apps, as when the gateway's channel goes away.
    /// </summary>
    public void Update(Dictionary<string, AppContract>? apps)
    {
        if (apps == null && Apps.Count == 0)
        {
            return;
        }
        Apps = apps ?? new Dictionary<string, AppContract>();
        OnSourceChanged?.Invoke(_siteId);
    }
}
