/*
 * Describes, as System.Text.Json shapes, a site and what hangs off it: weighted gateways,
 * connection brokers, routing and an entitlement token. It also describes the token's own
 * structure of entitlements, actions and app shortcuts. The types hold data only and link by
 * nesting, not by logic. Numeric and boolean members read as 0 or false when their keys are
 * missing, and every list except ConnectionBrokers stays null, so readers must handle null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// Token and API versions are plain ints, so a reply that lacks either reads as 0.
    /// </summary>
    public class SiteInfoContract
    {
        [JsonPropertyName("tokenVersion")]
        public int TokenVersion { get; set; }

        [JsonPropertyName("apiVersion")]
        public int ApiVersion { get; set; }

        [JsonPropertyName("id")]
        public string? SiteId { get; set; }

        [JsonPropertyName("name")]
        public string? SiteName { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("spaKeyName")]
        public string? SpaKeyName { get; set; }

        /// <summary>
        /// SpaKeyName and SpaKey are carried as strings, with no decoding in this type.
        /// </summary>
        [JsonPropertyName("spaKey")]
        public string? SpaKey { get; set; }

        [JsonPropertyName("vpnProtocol")]
        public string? VpnProtocol { get; set; }

        [JsonPropertyName("gateways")]
        public List<GatewayContract>? Gateways { get; set; }

        [JsonPropertyName("routing")]
        public RoutingContract? Routing { get; set; }

        /// <summary>
        /// Kept as a raw string, not as an EntitlementTokenContract.
        /// </summary>
        [JsonPropertyName("entitlementToken")]
        public string? EntitlementToken { get; set; }

        /// <summary>
        /// This is the only list here with an initializer, so a reply lacking connectionBrokers
        /// gives an empty list, not null.
        /// </summary>
        [JsonPropertyName("connectionBrokers")]
        public List<ConnectionBrokerContract> ConnectionBrokers { get; set; } = new List<ConnectionBrokerContract>();
    }

    public class EntitlementTokenContract
    {
        [JsonPropertyName("tokenId")]
        public string? TokenId { get; set; }

        /// <summary>
        /// Issued and Expires stay unparsed strings, so comparing them as times needs a parse
        /// first.
        /// </summary>
        [JsonPropertyName("issued")]
        public string? Issued { get; set; }

        [JsonPropertyName("expires")]
        public string? Expires { get; set; }

        [JsonPropertyName("claimsTokenId")]
        public string? ClaimsTokenId { get; set; }

        [JsonPropertyName("allocatedIp")]
        public AllocatedIpContract? AllocatedIp { get; set; }

        [JsonPropertyName("gatewayIds")]
        public List<string>? GatewayIds { get; set; }

        [JsonPropertyName("entitlements")]
        public List<EntitlementContract>? Entitlements { get; set; }

        [JsonPropertyName("entitlementScripts")]
        public string? EntitlementScripts { get; set; }
    }

    public class EntitlementContract
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("conditions")]
        public List<string>? Conditions { get; set; }

        [JsonPropertyName("actions")]
        public List<ActionContract>? Actions { get; set; }

        /// <summary>
        /// An entitlement may carry a single shortcut, a list of shortcuts, both or neither, since
        /// each has its own key and both may be null.
        /// </summary>
        [JsonPropertyName("appShortcut")]
        public AppShortcutContract? AppShortcut { get; set; }

        [JsonPropertyName("appShortcuts")]
        public List<AppShortcutContract>? AppShortcuts { get; set; }

        [JsonPropertyName("policyNames")]
        public List<string>? PolicyNames { get; set; }

        [JsonPropertyName("primarySite")]
        public string? PrimarySite { get; set; }
    }

    public class AllocatedIpContract
    {
        /// <summary>
        /// V4 and V6 are read independently, and either may be null on its own.
        /// </summary>
        [JsonPropertyName("v4")]
        public string? V4 { get; set; }

        [JsonPropertyName("v6")]
        public string? V6 { get; set; }
    }

    public class ActionContract
    {
        /// <summary>
        /// Type, Action and Subtype are free strings; no set of allowed values is enforced when
        /// deserializing.
        /// </summary>
        [JsonPropertyName("type")]
        public string? Type { get; set; }

        [JsonPropertyName("action")]
        public string? Action { get; set; }

        [JsonPropertyName("subtype")]
        public string? Subtype { get; set; }

        [JsonPropertyName("hosts")]
        public List<string>? Hosts { get; set; }

        /// <summary>
        /// Ports are typed as strings, so with default System.Text.Json settings the JSON must send
        /// them quoted or deserialization throws.
        /// </summary>
        [JsonPropertyName("ports")]
        public List<string>? Ports { get; set; }

        [JsonPropertyName("types")]
        public List<string>? Types { get; set; }
    }

    public class AppShortcutContract
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("url")]
        public string? Url { get; set; }

        [JsonPropertyName("colorCode")]
        public int ColorCode { get; set; }

        [JsonPropertyName("groupName")]
        public string? GroupName { get; set; }
    }

    public class RoutingContract
    {
        [JsonPropertyName("routes")]
        public List<string>? Routes { get; set; }

        [JsonPropertyName("entitlementBasedRouting")]
        public bool EntitlementBasedRouting { get; set; }

        [JsonPropertyName("excludedRoutes")]
        public List<string>? ExcludedRoutes { get; set; }
    }

    public class GatewayContract
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("host")]
        public string? Host { get; set; }

        [JsonPropertyName("weight")]
        public int Weight { get; set; }
    }

    public class ConnectionBrokerContract
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("host")]
        public string? Host { get; set; }
    }

    public class RingfenceRuleContract
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Actions use RingfenceActionContract, not ActionContract, and are null when the key is
        /// absent.
        /// </summary>
        [JsonPropertyName("actions")]
        public List<RingfenceActionContract>? Actions { get; set; }
    }
}
