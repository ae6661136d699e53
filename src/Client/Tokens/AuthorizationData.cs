/*
 * Plain data, filled once through init setters by TokenParser.ParseAuthorizationData and only read
 * afterwards.
 */
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens;

/// <summary>
/// The authorization reply as TokenParser.ParseAuthorizationData reads it: one entitlement token
/// per entitled site, and the policies that come with them.
/// </summary>
public class AuthorizationData
{
    public List<EntitlementToken> Tokens { get; init; }
    /// <summary>
    /// Has the same order and count as Tokens, because ParseAuthorizationData takes each token's
    /// SiteEntitlements in turn.
    /// </summary>
    public List<SiteEntitlements> SiteEntitlements { get; init; }
    /// <summary>
    /// This is an empty list rather than null when the reply has no rules, since
    /// ParseAuthorizationData substitutes [].
    /// </summary>
    public List<RingfenceRuleContract> RingfenceRules { get; init; }
    public string? ProxyAutoConfigUrl { get; init; }
    /// <summary>
    /// This is false when the reply carries no proxy auto-config section.
    /// </summary>
    public bool ProxyAutoConfigPersist { get; init; }
    public string? TrustedNetworkCheckDnsSuffix { get; init; }
    public ControllerDefinedClientSettings? ClientSettings { get; init; }
    public ProfileSettingsContract? ProfileSettings { get; init; }
    public string? HelpUrl { get; init; }
    /// <summary>
    /// This is null when the reply's claims token is null or empty.
    /// </summary>
    public ClaimsToken? ClaimsToken { get; init; }
    public string? MessageOfTheDay { get; init; }
    public bool TamperProofing { get; init; }
    public List<DnsSettingsContract>? DnsSettings { get; init; }
    public bool BlockLocalDnsRequests { get; init; }
    public string? ClientUpdateUrl { get; init; }
    public bool ForceClientUpdate { get; init; }
}
