/*
 * Holds the CA and VPN client certificates for a controller connection, and raises an update event
 * each time either one is assigned. The CA certificate is read from secure storage by controller
 * host. When storage has none and storage is not required, it is fetched from the controller
 * instead. The VPN certificate is reused from storage unless a forced update is set; otherwise a
 * new key pair is generated, the fetcher signs its public key, and the built certificate is
 * stored. RetrieveVpnCertificate needs the claims token to be set, while RemoveClientCertificate
 * does nothing without it.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Spa;
using Shared.Client.Tokens;
using Shared.Client.Types.RsaKey;
using Shared.Debug;
using Shared.Ssl.Exceptions;

namespace Shared.Client.Logic.Provider
{
    public class CertificateProvider : ICertificateProvider
    {
        private readonly ISecureStorage secureStorage;
        private readonly ITokenProvider tokenProvider;
        private readonly ISslProvider sslProvider;

        private string _caCertificate;
        private string _vpnCertificate;

        public CertificateProvider(ISecureStorage secureStorage, ITokenProvider tokenProvider, ISslProvider sslProvider)
        {
            this.secureStorage = secureStorage;
            this.tokenProvider = tokenProvider;
            this.sslProvider = sslProvider;
        }

        /// <summary>
        /// Uses a new SslProvider for key pair generation and certificate creation.
        /// </summary>
        public CertificateProvider(ISecureStorage secureStorage, ITokenProvider tokenProvider)
            : this(secureStorage, tokenProvider, new SslProvider()) { }

        public event VpnCertificateInfoUpdated OnVpnCertificateUpdated;
        public event CaCertificateInfoUpdated OnCaCertificateUpdated;

        public string CaCertificate
        {
            get => _caCertificate;
            // The setter is public and raises OnCaCertificateUpdated on every assignment, even
            // when the value is unchanged or null.
            set
            {
                _caCertificate = value;
                OnCaCertificateUpdated?.Invoke();
            }
        }

        /// <summary>
        /// When this is VpnCert, RetrieveVpnCertificate ignores a stored certificate and
        /// regenerates. It is reset to NoUpdate only after a successful signing.
        /// </summary>
        public CertificationForceUpdate CertificationForceUpdate { get; set; }

        public string VpnCertificate
        {
            get => _vpnCertificate;
            // Every assignment raises OnVpnCertificateUpdated, including the null set by
            // CleanLoginTokens.
            private set
            {
                _vpnCertificate = value;
                OnVpnCertificateUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Returns null when the certificate came from storage and the fetched certificate when it
        /// came from the controller, so a non-null result means a fetch took place. In both cases
        /// CaCertificate is set and its event fires.
        /// </summary>
        public string RetrieveCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher,
            ISecureStorage storage, bool throwIfNotStoredInSystem)
        {
            // The same flag is passed to storage, so the lookup itself may also enforce the
            // stored-only requirement.
            string storedCertificate = storage.FetchCaCertificate(controllerUrl.Url.Host, throwIfNotStoredInSystem);

            if (!string.IsNullOrEmpty(storedCertificate))
            {
                Log.Info($"CA certificate found in the storage for '{controllerUrl.Url.Host}'.");
                CaCertificate = storedCertificate;
                return null;
            }

            if (throwIfNotStoredInSystem)
            {
                // CAC enabled; certificate MUST be stored in the system, throw acordingly if it's not.
                Log.Warn("No CA certificate found in storage. Since Protection Profiles mode is enabled, aborting connection.");
                throw new CertificateInvalidException(retryLogin: false);
            }
            else
            {
                Log.Info("No CA certificate found in storage. Retrieving from controller.");
                // The fetched certificate is only kept in memory here; this method does not write
                // it to storage.
                CaCertificate = fetcher.GetCaCertificate(controllerUrl);
                return CaCertificate;
            }
        }

        /// <summary>
        /// Stores the controller's next CA certificate under the controller host. A not-found HTTP
        /// response only means there is none and is logged; any other exception propagates to the
        /// caller.
        /// </summary>
        public void RetrieveNextCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher)
        {
            try
            {
                Log.Info("Checking next CA certificate.");

                string nextCertificate = fetcher.GetNextCaCertificate();

                Log.Info("Received a next CA certificate. Storing it.");

                secureStorage.StoreNextCaCertificate(controllerUrl.Url.Host, nextCertificate);
            }
            catch (Shared.Http.Exceptions.HttpNotFoundException)
            {
                Log.Info("No next CA certificate in the system.");
            }
        }

        /// <summary>
        /// Only the VPN certificate is cleared; the CA certificate and the stored copy are left as
        /// they are.
        /// </summary>
        public void CleanLoginTokens()
        {
            VpnCertificate = null;
        }

        public SpaConfig GetSpa(EntitlementToken entitlementToken)
        {
            var spaConfig = new SpaConfig();

            // SPA settings are filled only when the site has a key, otherwise an empty SpaConfig
            // is returned. The name falls back to the site id when no key name is given.
            if (entitlementToken.SiteInfo.SpaKey != null)
            {
                spaConfig.Name = entitlementToken.SiteInfo.SpaKeyName ?? entitlementToken.SiteInfo.Id;
                spaConfig.Key = entitlementToken.SiteInfo.SpaKey;
            }

            return spaConfig;
        }

        /// <summary>
        /// Retrieves VPN Certificate and writes it to VpnCertificate
        /// </summary>
        /// <param name="fetcher">certificate fetcher object</param>
        /// <param name="storage">secure storage</param>
        /// <param name="storageName">key for certificate in storage</param>
        public bool RetrieveVpnCertificate(IVpnCertificateFetcher fetcher, ISecureStorage storage, string storageName)
        {
            // The claims token is read without a null check, so it must already be present.
            string username = tokenProvider.ClaimsToken.Info.DistinguishedName;

            string storedCert = storage.FetchClientCertificate(storageName);

            // if stored certificate exists and not forcing an update
            if (!string.IsNullOrEmpty(storedCert) && CertificationForceUpdate != CertificationForceUpdate.VpnCert)
            {
                VpnCertificate = storedCert;

                Log.Info($"VPN certificate found in secure storage for '{username}'.");

                return true;
            }

            // This only selects the log message: a certificate already in memory means it is being
            // replaced.
            if (VpnCertificate == null)
            {
                Log.Info($"No VPN certificate found in secure storage for '{username}'. Generating a new key pair.");
            }
            else
            {
                Log.Info($"VPN certificate needs to be updated for '{username}'. Generating a new key pair.");
            }

            // generate RSA public-private key pair
            RsaKeyPair rsaKeyPair = sslProvider.GenerateKeyPair();
            Log.Info("A new key pair for VPN certificate was generated. Asking controller to create a certificate out of it.");

            // try signing public key with fetcher object
            if (!SignVpnCertificate(rsaKeyPair.PublicKey, out string controllerSignedVpnCertificate, fetcher))
            {
                Log.Error($"VPN certificate signing for '{username}' has failed.");

                // use existing (expired) stored certificate
                VpnCertificate = storedCert; // treat this as fallback
                // Returns false with VpnCertificate set to the stored value, which is null or
                // empty when nothing was stored.
                return false;
            }

            // certificate is retrieved and signed here
            Log.Info($"New VPN certificate for '{username}' is retrieved from controller.");
            Log.Debug(controllerSignedVpnCertificate);

            // The force flag is cleared only after signing succeeds, so a failed attempt repeats
            // the forced update on the next call.
            CertificationForceUpdate = CertificationForceUpdate.NoUpdate;

            Log.Info($"VPN certificate retrieved for {username}.");

            // Combines the generated key pair with the controller-signed certificate. The result
            // is written through the injected secureStorage, not through the storage parameter
            // used for the lookup.
            VpnCertificate = sslProvider.CreateCertificate(rsaKeyPair, controllerSignedVpnCertificate);

            // store new certificate
            secureStorage.StoreClientCertificate(storageName, VpnCertificate);

            return true;
        }

        private static bool SignVpnCertificate(string rsaPublicKey, out string vpnCertificate,
            IVpnCertificateFetcher fetcher)
        {
            vpnCertificate = fetcher.SignVpnCertificate(rsaPublicKey);

            // A null reply from the fetcher counts as a signing failure.
            return vpnCertificate != null;
        }

        public void RemoveClientCertificate(ControllerUrl controllerUrl)
        {
            // token should exist at this point
            if (tokenProvider.ClaimsToken == null)
            {
                return;
            }
            // The storage key is derived from the controller URL and the user's distinguished
            // name.
            string storename = ControllerCertificate.CreateCertificateStorageName(controllerUrl, tokenProvider.ClaimsToken.Info.DistinguishedName);
            secureStorage.RemoveClientCertificate(storename);
        }
    }
}
