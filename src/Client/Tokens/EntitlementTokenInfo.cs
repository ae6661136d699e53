namespace Shared.Client.Tokens;

public struct EntitlementTokenInfo
{
    public string TokenId { get; }
    public DateTime ExpirationTime { get; }
    public string AllocatedIpv4 { get; }
    public string AllocatedIpv6 { get; }
}
