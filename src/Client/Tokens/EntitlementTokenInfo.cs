namespace Shared.Client.Tokens;

/// <summary>
/// ExpirationTime is local time, since callers compare it with DateTime.Now.
/// </summary>
public struct EntitlementTokenInfo
{
    public string TokenId { get; init; }
    public DateTime ExpirationTime { get; init; }
    public string AllocatedIpv4 { get; init; }
    public string AllocatedIpv6 { get; init; }
}
