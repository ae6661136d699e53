namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class TrustedNetworkCheck
    {
        public string? DnsSuffix { get; set; }
    }
}
