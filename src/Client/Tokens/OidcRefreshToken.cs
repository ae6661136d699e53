using System.Text.Json;
using Shared.Utility.Json;

namespace Shared.Client.Tokens;

/// <summary>
/// The refresh token an OIDC sign-in left, with the user it signs in, as kept in secure storage.
/// </summary>
public class OidcRefreshToken
{
    public string? RefreshToken { get; set; }
    public string? Username { get; set; }

    /// <summary>
    /// Nothing stored gives null; what is not this JSON is a FormatException.
    /// </summary>
    public static OidcRefreshToken? CreateFromJson(string? json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }

        try
        {
            return Serializer.ToObject<OidcRefreshToken>(json);
        }
        catch (JsonException e)
        {
            throw new FormatException(e.Message, e);
        }
    }

    public string ToJsonString()
    {
        return Serializer.ToJson(this);
    }
}
