namespace Shared.Client.Tokens;

public class EntitlementToken
{
    public string Raw { get; }
    public EntitlementTokenInfo TokenInfo { get; }
    public EntitlementSiteInfo SiteInfo { get; }
    public SiteEntitlements SiteEntitlements { get; }
}
