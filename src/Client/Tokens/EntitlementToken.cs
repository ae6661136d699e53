namespace Shared.Client.Tokens;

/// <summary>
/// One site's entitlement token: the raw JWT, forwarded to the site's gateways, with what the
/// client reads from its body and from the site description around it.
/// </summary>
public class EntitlementToken
{
    public EntitlementToken(string raw, EntitlementTokenInfo tokenInfo, EntitlementSiteInfo siteInfo, SiteEntitlements siteEntitlements)
    {
        Raw = raw;
        TokenInfo = tokenInfo;
        SiteInfo = siteInfo;
        SiteEntitlements = siteEntitlements;
    }

    public string Raw { get; }
    public EntitlementTokenInfo TokenInfo { get; }
    public EntitlementSiteInfo SiteInfo { get; }
    public SiteEntitlements SiteEntitlements { get; }
}
