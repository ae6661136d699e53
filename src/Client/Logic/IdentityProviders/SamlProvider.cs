namespace Shared.Client.Logic.IdentityProviders;

public class SamlProvider : IdentityProvider
{
    public string? Token { get; set; }
    public string? RedirectUrl { get; set; }
    public string? Username { get; set; }

    public override bool RequireUiAction => true;

    protected override string? UserName => Username;
}
