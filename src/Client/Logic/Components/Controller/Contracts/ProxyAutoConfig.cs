namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class ProxyAutoConfig
    {
        public string? Url { get; set; }
        public bool Persist { get; set; }
    }
}
