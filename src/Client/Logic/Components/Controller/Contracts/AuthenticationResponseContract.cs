/*
 * Maps a JSON authentication reply onto a mutable record through System.Text.Json property names,
 * and builds a one-line text summary of it. The constructor starts three of its lists empty, so a
 * reply that omits them still yields empty lists. Other reference members stay null when their
 * keys are absent.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public record AuthenticationResponseContract
    {
        [JsonPropertyName("claimsToken")]
        public string? ClaimsToken { get; set; }

        [JsonPropertyName("onDemandClaims")]
        public List<OnDemandClaimContract> OnDemandClaims { get; set; }

        /// <summary>
        /// The wire name customScriptChecksums differs from the property name, so renaming either
        /// side breaks the mapping.
        /// </summary>
        [JsonPropertyName("customScriptChecksums")]
        public List<DeviceScriptChecksumContract> DeviceScriptChecksums { get; set; }

        [JsonPropertyName("verifiedDnsNamesJwts")]
        public List<string> VerifiedDnsNamesJwts { get; set; }

        [JsonPropertyName("onBoardingCookie")]
        public string? OnBoardingCookie { get; set; }

        [JsonPropertyName("dnsServers")]
        public List<string> DnsServers { get; set; }

        [JsonPropertyName("dnsSearchDomains")]
        public List<string> DnsSearchDomains { get; set; }

        [JsonPropertyName("blockLocalDnsRequests")]
        public bool BlockLocalDnsRequests { get; set; }

        [JsonPropertyName("enforceWindowsNetworkProfileAsDomain")]
        public bool EnforceWindowsNetworkProfileAsDomain { get; set; }

        [JsonPropertyName("inactivityTimeoutMinutes")]
        public int InactivityTimeoutMinutes { get; set; }

        [JsonPropertyName("networkInactivityTimeoutEnabled")]
        public bool NetworkInactivityTimeoutEnabled { get; set; }

        [JsonPropertyName("passwordWarning")]
        public PasswordWarningContract? PasswordWarning { get; set; }

        /// <summary>
        /// When the keys are present, deserializing replaces these empty lists with the parsed
        /// ones; when they are missing, the empty lists remain.
        /// </summary>
        public AuthenticationResponseContract()
        {
            OnDemandClaims = new List<OnDemandClaimContract>();
            DeviceScriptChecksums = new List<DeviceScriptChecksumContract>();
            VerifiedDnsNamesJwts = new List<string>();
        }

        /// <summary>
        /// Leaves out ClaimsToken, OnBoardingCookie and PasswordWarning. VerifiedDnsNamesJwts is
        /// printed only as a count, so a three-item list appears as "3 Items" rather than as the
        /// token strings.
        /// </summary>
        public override string ToString()
        {
            return $"OnDemandClaims: {OnDemandClaims.ToArrayString()}, DeviceScriptChecksums: {DeviceScriptChecksums.ToArrayString()}, " +
                   $"DnsServers: {DnsServers.ToArrayString()}, DnsSearchDomains: {DnsSearchDomains.ToArrayString()}, " +
                   $"BlockLocalDnsRequests: {BlockLocalDnsRequests}, EnforceWindowsNetworkProfileAsDomain: {EnforceWindowsNetworkProfileAsDomain}, " +
                   $"InactivityTimeout: {InactivityTimeoutMinutes}, NetworkInactivityTimeoutEnabled: {NetworkInactivityTimeoutEnabled}," +
                   $"VerifiedDnsNamesJwts: {VerifiedDnsNamesJwts.Count} Items";
        }
    }
}
