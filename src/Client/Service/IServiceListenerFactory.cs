/*
 * Creates service listeners, and each one is disposable through IServiceListener.
 */
namespace Shared.Client.Service;

public interface IServiceListenerFactory
{
    IServiceListener CreateServiceListener();
}
