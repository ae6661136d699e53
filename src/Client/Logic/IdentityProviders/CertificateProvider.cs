using Shared.Client.App.Interfaces;
using System.Security;

namespace Shared.Client.Logic.IdentityProviders;

public class CertificateProvider : IdentityProvider
{
    public SecureCertificate SecureCertificate { get; }
    public SecureString? RenewalPin { get; set; }
}
