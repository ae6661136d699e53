/*
 * Declares an interface whose only member is IDisposable's Dispose.
 */
namespace Shared.Client.Logic.Components.DeviceNetwork;

public interface INetworkChangeSubscription : IDisposable
{
}
