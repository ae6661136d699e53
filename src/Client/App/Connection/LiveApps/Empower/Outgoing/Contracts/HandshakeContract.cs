using System.Text.Json.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
    /// <summary>
    /// The client's answer to the UI's handshake.
    /// </summary>
    public class HandshakeContract
    {
        [JsonPropertyName("clientVersion")]
        public string? ClientVersion { get; init; }

        /// <summary>
        /// Full, Lite, Web, ...; a Web client refuses the calls that are not allowed on the web.
        /// </summary>
        [JsonPropertyName("clientType")]
        public string ClientType { get; init; } = "";
    }
}
