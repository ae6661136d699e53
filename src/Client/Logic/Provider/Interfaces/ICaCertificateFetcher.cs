/*
 * Fetches, as strings, the CA certificate for a controller URL and the next CA certificate.
 */
using Shared.Client.Logic.Components.Controller.Types;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface ICaCertificateFetcher
    {
        string GetCaCertificate(ControllerUrl controllerUrl);
        string GetNextCaCertificate();
    }
}
