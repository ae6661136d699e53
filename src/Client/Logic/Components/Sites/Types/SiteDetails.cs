/*
 * The JSON shape of one site's details: its name, gateway, connection flag and entitlement list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Sites.Types
{
    [DataContract(Name = "siteDetails")]
    public struct SiteDetails
    {
        [JsonPropertyName("site")]
        public string Name { get; set; }

        [JsonPropertyName("gateway")]
        public string Gateway { get; set; }

        [JsonPropertyName("connected")]
        public bool Connected { get; set; }

        [JsonPropertyName("entitlements")]
        public List<string> Entitlements { get; set; }
    }
}
