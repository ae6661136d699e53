using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens;

public class SiteEntitlements
{
    public string Name { get; }
    public List<EntitlementContract> Entitlements { get; }

    public string ToEntitlementLogString()
    {
        throw new NotImplementedException();
    }
}
