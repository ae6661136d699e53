/*
 * Facts about the current session, written under the JSON names below.
 * StateContract.FromStatusProvider puts the session details handler's instance in its
 * "sessionDetails" member. The address and username strings are nullable and start out null, and
 * every flag defaults to false.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
    public class SessionDetailsContract
    {
        [JsonPropertyName("connected")]
        public bool Connected { get; set; }

        [JsonPropertyName("ip4")]
        public string? Ip4 { get; set; }

        [JsonPropertyName("ip6")]
        public string? Ip6 { get; set; }

        [JsonPropertyName("username")]
        public string? Username { get; set; }

        [JsonPropertyName("ringfenceEnabled")]
        public bool RingfenceEnabled { get; set; }

        [JsonPropertyName("deviceProxyEnabled")]
        public bool DeviceProxyEnabled { get; set; }

        [JsonPropertyName("suspended")]
        public bool Suspended { get; set; }

        [JsonPropertyName("suspendedByPolicy")]
        public bool SuspendedByPolicy { get; set; }

        [JsonPropertyName("portalBannerShown")]
        public bool PortalBannerShown { get; set; }
    }
}
