using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens;

public class AuthorizationData
{
    public List<EntitlementToken> Tokens { get; }
    public List<SiteEntitlements> SiteEntitlements { get; }
    public List<RingfenceRuleContract> RingfenceRules { get; }
    public string? ProxyAutoConfigUrl { get; }
    public bool ProxyAutoConfigPersist { get; }
    public string? TrustedNetworkCheckDnsSuffix { get; }
    public ControllerDefinedClientSettings? ClientSettings { get; }
    public ProfileSettingsContract? ProfileSettings { get; }
    public string? HelpUrl { get; }
    public ClaimsToken? ClaimsToken { get; }
    public string? MessageOfTheDay { get; }
    public bool TamperProofing { get; }
    public List<DnsSettingsContract>? DnsSettings { get; }
    public bool BlockLocalDnsRequests { get; }
    public string? ClientUpdateUrl { get; }
    public bool ForceClientUpdate { get; }
}
