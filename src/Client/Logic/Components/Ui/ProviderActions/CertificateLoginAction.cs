using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using Shared.Client.App.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class CertificateLoginAction : AuthenticationLoginAction
    {
        public List<SecureCertificate> Certificates { get; set; }
        public SecureCertificate SelectedCertificate { get; set; }
        public bool UsePinCaching { get; set; }

        public SecureString Pin { get; set; }
        public bool ShowPinUi { get; set; }

        public bool CancelPinUi { get; set; }
        public bool CleanPin { get; set; }

        public bool Refresh { get; set; }

        /// <summary>
        /// An unknown thumbprint or null Certificates leaves no selection. Any change of the
        /// selected id, including to none, sets CleanPin; reselecting the same id does not.
        /// </summary>
        public void SetCertificateThumbprint(string certificateThumbprint)
        {
            var prevCertId = SelectedCertificate?.Id;
            SelectedCertificate = Certificates?.Find(cert => cert.Id == certificateThumbprint);
            if (prevCertId != SelectedCertificate?.Id)
            {
                CleanPin = true;
            }
        }

        /// <summary>
        /// Drops the pin and flags the pin prompt as cancelled.
        /// </summary>
        public void SetCancelPin()
        {
            Pin = null;
            CancelPinUi = true;
        }

        /// <summary>
        /// The configured certificate file; without one, the certificate of the configured common
        /// name among those the certificates path offers, or else the one it offers. It is unlocked
        /// by the configured password. No one can type a PIN here, so without a password the empty
        /// one is tried and a locked key fails with its error.
        /// </summary>
        public override Task ServiceResponseAsync(IConfiguratorManager configurationManager)
        {
            var certificate = configurationManager.GetCertificateCredentials();
            if (certificate?.Username is { Length: > 0 } path)
            {
                Certificates = SecureCertificate.Load(path);
                SelectedCertificate = Certificates.FirstOrDefault();
            }
            else if (configurationManager.LocalComputerCertificateName is { } name)
            {
                SelectedCertificate = Certificates?.Find(c => c.UserName == name);
            }
            Pin = new NetworkCredential("", certificate?.Password).SecurePassword;
            return SubmitAsync();
        }
    }
}
