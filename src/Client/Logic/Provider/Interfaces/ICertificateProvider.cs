/*
 * Holds the CA and VPN certificates as strings and has an event for an update of each. Every
 * Retrieve method takes a fetcher, and the CA and VPN ones also take secure storage.
 * RetrieveVpnCertificate reports success as a bool. The provider also cleans login tokens, removes
 * a controller's client certificate and gives a SpaConfig for an entitlement token.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Spa;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface ICertificateProvider
    {
        event VpnCertificateInfoUpdated OnVpnCertificateUpdated;
        event CaCertificateInfoUpdated OnCaCertificateUpdated;
        string CaCertificate { get; set; }
        string VpnCertificate { get; }
        CertificationForceUpdate CertificationForceUpdate { get; set; }
        string RetrieveCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ISecureStorage storage, bool throwIfNotStoredInSystem);
        // ControllerLogic's timed refresh checks for a next CA through this.
        void RetrieveNextCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher);
        void CleanLoginTokens();
        SpaConfig GetSpa(EntitlementToken entitlementToken);
        bool RetrieveVpnCertificate(IVpnCertificateFetcher fetcher, ISecureStorage storage, string storageName);
        void RemoveClientCertificate(ControllerUrl controllerUrl);
    }
}
