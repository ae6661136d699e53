using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.UserAction.Types;

public class EnterPasswordInfo
{
    public RemedyProperties RemedyProperties { get; }
    public string? Password { get; }
    public string? SamlToken { get; }
    public string? IdToken { get; }
    public SignedData? SignedData { get; }

    public static EnterPasswordInfo Credentials(RemedyProperties remedyProperties, string password)
    {
        throw new NotImplementedException();
    }

    public static EnterPasswordInfo Saml(RemedyProperties remedyProperties, string samlToken)
    {
        throw new NotImplementedException();
    }

    public static EnterPasswordInfo Oidc(RemedyProperties remedyProperties, string idToken)
    {
        throw new NotImplementedException();
    }

    public static EnterPasswordInfo Certificate(RemedyProperties remedyProperties, SignedData signedData)
    {
        throw new NotImplementedException();
    }
}
