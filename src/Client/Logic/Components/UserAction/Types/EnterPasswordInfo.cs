using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.UserAction.Types;

/// <summary>
/// The answer to a password remedy: exactly one of password, SAML response, id token or signed
/// data is set, by the factory that made it.
/// </summary>
public class EnterPasswordInfo
{
    private EnterPasswordInfo(RemedyProperties remedyProperties)
    {
        RemedyProperties = remedyProperties;
    }

    public RemedyProperties RemedyProperties { get; }
    public string? Password { get; private init; }
    public string? SamlToken { get; private init; }
    public string? IdToken { get; private init; }
    public SignedData? SignedData { get; private init; }

    public static EnterPasswordInfo Credentials(RemedyProperties remedyProperties, string password)
    {
        return new EnterPasswordInfo(remedyProperties) { Password = password };
    }

    public static EnterPasswordInfo Saml(RemedyProperties remedyProperties, string samlToken)
    {
        return new EnterPasswordInfo(remedyProperties) { SamlToken = samlToken };
    }

    public static EnterPasswordInfo Oidc(RemedyProperties remedyProperties, string idToken)
    {
        return new EnterPasswordInfo(remedyProperties) { IdToken = idToken };
    }

    public static EnterPasswordInfo Certificate(RemedyProperties remedyProperties, SignedData signedData)
    {
        return new EnterPasswordInfo(remedyProperties) { SignedData = signedData };
    }

    /// <summary>
    /// Names only the kind of answer, never its secret.
    /// </summary>
    public override string ToString()
    {
        var kind = Password != null ? "password" : SamlToken != null ? "SAML" : IdToken != null ? "OIDC" : "certificate";
        return $"{kind} for {RemedyProperties}";
    }
}
