namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class RingfenceActionContract
    {
        public string? Action { get; set; }
        public string? Direction { get; set; }
        public string? Protocol { get; set; }
        public List<string>? Hosts { get; set; }
        public List<string>? Ports { get; set; }
        public List<string>? Types { get; set; }
    }
}
