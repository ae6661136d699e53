/*
 * A certificate renewal that also takes a PIN, which stays empty until the user sets it.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewCertificatePinAction : RenewUserAction
    {
        public string Pin { get; set; } = string.Empty;

        public override string Type => "renewCertificatePin";
    }
}
