namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class CertificateContract
    {
        public string? Certificate { get; set; }
    }
}
