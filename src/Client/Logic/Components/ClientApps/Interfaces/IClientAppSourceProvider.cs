using Shared.Client.Logic.Components.ControlChannel.Contracts;

namespace Shared.Client.Logic.Components.ClientApps.Interfaces;

/// <summary>
/// A site's source of client apps; it names the site when its apps change.
/// </summary>
public interface IClientAppSourceProvider
{
    event Action<string>? OnSourceChanged;
    IReadOnlyDictionary<string, AppContract> Apps { get; }
}
