namespace Shared.Client.Tokens;

public class ClaimsToken
{
    public string Token { get; }
    public ClaimsTokenInfo Info { get; }
}
