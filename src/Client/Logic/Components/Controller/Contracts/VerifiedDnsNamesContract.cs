namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class VerifiedDnsNamesContract
    {
        public DateTime Expiration { get; set; }
        public List<string> Names { get; set; }
        public List<string> Hashes { get; set; }
    }
}
