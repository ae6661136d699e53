using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens;

/// <summary>
/// The entitlements one site's token grants.
/// </summary>
public class SiteEntitlements
{
    public SiteEntitlements(string name, List<EntitlementContract> entitlements)
    {
        Name = name;
        Entitlements = entitlements;
    }

    public string Name { get; }
    public List<EntitlementContract> Entitlements { get; }

    /// <summary>
    /// For example "Site 'Office': 2 entitlement(s): 'Mail', 'Wiki'".
    /// </summary>
    public string ToEntitlementLogString()
    {
        return $"Site '{Name}': {Entitlements.Count} entitlement(s): " +
               string.Join(", ", Entitlements.Select(entitlement => $"'{entitlement.Name}'"));
    }
}
