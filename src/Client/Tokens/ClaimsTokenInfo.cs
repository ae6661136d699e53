namespace Shared.Client.Tokens;

public class ClaimsTokenInfo
{
    public string TokenId { get; }
    public string DistinguishedName { get; }
    public string Username { get; }
}
