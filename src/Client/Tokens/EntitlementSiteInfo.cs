using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens;

/// <summary>
/// The site an entitlement token is for, as the authorization reply describes it.
/// </summary>
public class EntitlementSiteInfo
{
    public string Id { get; init; }
    public string Name { get; init; }
    public string? Description { get; init; }
    public int ApiVersion { get; init; }
    public string? SpaKey { get; init; }
    public string? SpaKeyName { get; init; }
    public List<string>? Routes { get; init; }
    public List<string>? ExcludedRoutes { get; init; }
    public bool EntitlementBasedRouting { get; init; }
    public List<EntitlementSiteGateway> Gateways { get; init; }
    public List<ConnectionBrokerContract> ConnectionBrokers { get; init; }
}
