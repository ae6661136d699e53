namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewCertificatePinAction : RenewUserAction
    {
        public string Pin { get; set; }
        public override string Type { get; }
    }
}
