namespace Shared.Client.Tokens;

public class OidcRefreshToken
{
    public string? RefreshToken { get; set; }
    public string? Username { get; set; }

    public static OidcRefreshToken? CreateFromJson(string? json)
    {
        throw new NotImplementedException();
    }

    public string ToJsonString()
    {
        throw new NotImplementedException();
    }
}
