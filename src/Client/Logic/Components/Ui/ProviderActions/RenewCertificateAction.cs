/*
 * A certificate renewal; only its type name differs from RenewUserAction.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewCertificateAction : RenewUserAction
    {
        public override string Type => "renewCertificate";
    }
}
