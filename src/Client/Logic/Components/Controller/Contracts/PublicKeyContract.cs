namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class PublicKeyContract
    {
        public string? PublicKey { get; set; }
    }
}
