using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens;

public class EntitlementSiteInfo
{
    public string Id { get; }
    public string Name { get; }
    public string? Description { get; }
    public int ApiVersion { get; }
    public string? SpaKey { get; }
    public string? SpaKeyName { get; }
    public List<string>? Routes { get; }
    public List<string>? ExcludedRoutes { get; }
    public bool EntitlementBasedRouting { get; }
    public List<EntitlementSiteGateway> Gateways { get; }
    public List<ConnectionBrokerContract> ConnectionBrokers { get; }
}
