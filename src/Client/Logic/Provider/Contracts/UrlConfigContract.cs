/*
 * JSON shape of a URL configuration: SPA settings, current and next CA fingerprints, identity
 * provider name and profile name, each under a camelCase property name.
 */
using System.Text.Json.Serialization;
using Shared.Client.Spa;

namespace Shared.Client.Logic.Provider.Contracts {
    public class UrlConfigContract {
        [JsonPropertyName("spa")]
        public SpaConfig Spa { get; set; }
        
        [JsonPropertyName("caFingerprint")]
        public string CaFingerprint { get; set; }
        
        [JsonPropertyName("identityProviderName")]
        public string IdentityProviderName { get; set; }
        
        [JsonPropertyName("profileName")]
        public string ProfileName { get; set; }
        
        [JsonPropertyName("nextCaFingerprint")]
        public string NextCaFingerprint { get; set; }
    }
}
