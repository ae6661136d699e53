using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.IdentityProviders;

public class OidcProvider : IdentityProvider
{
    public static string ParseUserName(string idToken)
    {
        throw new NotImplementedException();
    }

    public bool HasTokens { get; }
    public string? Username { get; set; }
    public string? IdToken { get; set; }
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public string Scope { get; }
    public string ClientId { get; }
    public string AuthUrl { get; }
    public string TokenUrl { get; }
    public bool GoogleWantsRefreshToken { get; }
    public string? GoogleClientSecret { get; }

    public override bool RequireUiAction => true;

    protected override string? UserName => Username;

    public void UpdateDetails(ProviderNameObject? providerDetails)
    {
        throw new NotImplementedException();
    }
}
