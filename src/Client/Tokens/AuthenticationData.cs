/*
 * Bundles a claims token with the DNS, password-warning and inactivity settings given to the
 * constructor. Every property is fixed once built except ClaimsToken, which can be swapped for a
 * newer token while the rest stays as constructed.
 */
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens;

public class AuthenticationData
{
    public AuthenticationData(ClaimsToken claimsToken, List<OnDemandClaimContract> onDemandClaims, List<DeviceScriptChecksumContract> deviceScriptChecksums, string? onBoardingCookie, List<string> dnsServers, List<string> dnsSearchDomains, bool blockLocalDnsRequests, bool enforceWindowsNetworkProfileAsDomain, PasswordWarningContract? passwordWarning, int inactivityTimeoutMinutes, bool networkInactivityTimeoutEnabled)
    {
        // The constructor stores each list as passed, without copying it, so later changes the
        // caller makes to those lists show through this object.
        ClaimsToken = claimsToken;
        OnDemandClaims = onDemandClaims;
        DeviceScriptChecksums = deviceScriptChecksums;
        OnBoardingCookie = onBoardingCookie;
        DnsServers = dnsServers;
        DnsSearchDomains = dnsSearchDomains;
        BlockLocalDnsRequests = blockLocalDnsRequests;
        EnforceWindowsNetworkProfileAsDomain = enforceWindowsNetworkProfileAsDomain;
        PasswordWarning = passwordWarning;
        InactivityTimeoutMinutes = inactivityTimeoutMinutes;
        NetworkInactivityTimeoutEnabled = networkInactivityTimeoutEnabled;
    }

    /// <summary>
    /// This is the only property with a setter, so a new claims token can be put in without
    /// rebuilding the other settings.
    /// </summary>
    public ClaimsToken ClaimsToken { get; set; }
    public List<OnDemandClaimContract> OnDemandClaims { get; }
    public List<DeviceScriptChecksumContract> DeviceScriptChecksums { get; }
    public string? OnBoardingCookie { get; }
    public List<string> DnsServers { get; }
    public List<string> DnsSearchDomains { get; }
    public bool BlockLocalDnsRequests { get; }
    public bool EnforceWindowsNetworkProfileAsDomain { get; }
    public PasswordWarningContract? PasswordWarning { get; }
    /// <summary>
    /// The constructor does no range check, so any value is stored as given, zero or negative
    /// included.
    /// </summary>
    public int InactivityTimeoutMinutes { get; }
    public bool NetworkInactivityTimeoutEnabled { get; }
}
