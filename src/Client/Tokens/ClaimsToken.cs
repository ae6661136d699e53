namespace Shared.Client.Tokens;

/// <summary>
/// The controller-issued claims token: the raw JWT, sent on as it is, and the claims the client
/// reads from it.
/// </summary>
public class ClaimsToken
{
    public ClaimsToken(string token, ClaimsTokenInfo info)
    {
        Token = token;
        Info = info;
    }

    public string Token { get; }
    public ClaimsTokenInfo Info { get; }
}
