using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// A device claim the controller asks for by name: a probe of IOnDemandClaimProvider (Command
    /// "fileExists", "processRunning", ... with its argument in Args) or "runScript", which runs the
    /// device script named Script with Args and claims its output.
    /// </summary>
    public class OnDemandClaimContract
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("command")]
        public string? Command { get; set; }

        [JsonPropertyName("args")]
        public string? Args { get; set; }

        [JsonPropertyName("script")]
        public string? Script { get; set; }

        public override string ToString() => $"{Name}: {Command} {Script} {Args}";
    }
}
