using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Tokens.Contracts;

public class AuthTokenContract : IGatewayContract
{
    public string? ClaimsToken { get; set; }
    public string? UntrustedClaimsToken { get; set; }
    public string? EntitlementToken { get; set; }
    public int Version { get; set; }
}
