namespace Shared.Client.Logic.Components.ClientApps.Interfaces;

public interface IClientAppSourcesProvider
{
}
