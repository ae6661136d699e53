namespace Shared.Client.Logic.Components.ClientApps.Interfaces;

public interface IClientAppSourcesProvider
{
    /// <summary>
    /// True, with the current sources, when a source changed or the number of sources did since
    /// the last call.
    /// </summary>
    bool AppSourceProvidersChanged(out IEnumerable<IClientAppSourceProvider> sources);
}
