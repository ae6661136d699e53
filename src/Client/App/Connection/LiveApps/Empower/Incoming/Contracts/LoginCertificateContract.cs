/*
 * Certificate login data: a nullable Thumbprint and Pin, plus CancelPin and Refresh flags.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class LoginCertificateContract
    {
        public string? Thumbprint { get; set; }
        public string? Pin { get; set; }
        public bool CancelPin { get; set; }
        public bool Refresh { get; set; }
    }
}
