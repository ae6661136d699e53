/*
 * Holds one site's entry of the VPN driver's status notification, read with System.Text.Json under
 * the given property names. SiteLogic takes the state, gateway name and NAT mode from it on each
 * pass.
 */
using System.Text.Json.Serialization;
using Shared.Vpn;

namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// One site's entry of the VPN driver's "status" notification. The state follows the status
    /// text: "up", "connected", anything else is disconnected.
    /// </summary>
    public class SiteStatus
    {
        /// <summary>
        /// JsonIgnore keeps this derived value out of serialization. It is computed from Status on
        /// every read, ignoring case, so "UP" gives Up, and a null or unknown Status gives
        /// Disconnected.
        /// </summary>
        [JsonIgnore]
        public SiteState SiteState => Status?.ToLowerInvariant() switch
        {
            "up" => SiteState.Up,
            "connected" => SiteState.Connected,
            _ => SiteState.Disconnected
        };

        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }

        [JsonPropertyName("gateway-name")]
        public string? GatewayName { get; set; }

        [JsonPropertyName("host")]
        public string? Host { get; set; }

        [JsonPropertyName("ip")]
        public string? Ip { get; set; }

        [JsonPropertyName("nat-mode")]
        public string? NatMode { get; set; }

        [JsonPropertyName("error-code")]
        public VpnErrorCode VpnErrorCode { get; set; }

        public override string ToString()
        {
            // Lists every field for logs; a null field prints as empty text.
            return $"Status: {Status}, Error: {Error}, ErrorCode: {VpnErrorCode}, GatewayName: {GatewayName}, Host: {Host}, Ip: {Ip}, NatMode: {NatMode}";
        }
    }
}
