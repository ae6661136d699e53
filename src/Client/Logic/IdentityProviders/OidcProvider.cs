using System.Buffers.Text;
using System.Text.Json.Nodes;
using Shared.Client.App;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.IdentityProviders.Handler;

namespace Shared.Client.Logic.IdentityProviders;

/// <summary>
/// Signs in with the ID token (or access token) that the OpenID Connect provider issued; the
/// endpoints and the client come from the controller's description of the provider.
/// </summary>
public class OidcProvider : IdentityProvider
{
    /// <summary>
    /// The user an ID token names: its preferred username, else its e-mail, else its subject.
    /// </summary>
    public static string ParseUserName(string idToken)
    {
        var parts = idToken.Split('.');
        if (parts.Length < 2)
        {
            throw new FormatException("The ID token is not a JWT.");
        }

        var payload = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1])) as JsonObject;
        return (string?)payload?["preferred_username"] ?? (string?)payload?["email"] ?? (string?)payload?["sub"] ?? "";
    }

    public bool HasTokens => !string.IsNullOrEmpty(IdToken) || !string.IsNullOrEmpty(AccessToken);
    public string? Username { get; set; }
    public string? IdToken { get; set; }
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public string Scope { get; private set; } = "openid";
    public string ClientId { get; private set; } = "";
    public string AuthUrl { get; private set; } = "";
    public string TokenUrl { get; private set; } = "";

    /// <summary>
    /// Google hands out refresh tokens only when asked for offline access.
    /// </summary>
    public bool GoogleWantsRefreshToken => Uri.TryCreate(AuthUrl, UriKind.Absolute, out var url) && url.Host == "accounts.google.com";

    public string? GoogleClientSecret { get; private set; }

    public override bool RequireUiAction => true;

    protected override string? UserName => Username;

    /// <summary>
    /// Without details (the controller could not be asked) the known ones stay.
    /// </summary>
    public void UpdateDetails(ProviderNameObject? providerDetails)
    {
        if (providerDetails == null)
        {
            return;
        }

        Scope = providerDetails.Scope ?? Scope;
        ClientId = providerDetails.ClientId ?? ClientId;
        AuthUrl = providerDetails.AuthUrl ?? AuthUrl;
        TokenUrl = providerDetails.TokenUrl ?? TokenUrl;
        GoogleClientSecret = providerDetails.ClientSecret;
    }

    public override LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
    {
        var contract = base.CreateAuthenticationContract(deviceInfo);
        contract.Username = Username;
        contract.IdToken = IdToken;
        contract.AccessToken = AccessToken;
        return contract;
    }

    /// <summary>
    /// The ID and access tokens are good for one sign-in; with discardRefreshToken the refresh token goes
    /// too, since the controller refused what it gave.
    /// </summary>
    public override void DiscardToken(bool discardRefreshToken = false)
    {
        IdToken = null;
        AccessToken = null;
        if (discardRefreshToken)
        {
            RefreshToken = null;
        }
    }

    public override ProviderHandler CreateHandler(ProviderHandlerFactory factory, AppSettings appSettings, bool isRemedy)
    {
        return factory.CreateOidcHandler(this, appSettings.BrowserHost, appSettings.AutoSaml, isRemedy);
    }
}
