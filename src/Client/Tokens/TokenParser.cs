using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens;

public static class TokenParser
{
    public static string CreateDeviceClaimsToken(DeviceClaimsToken deviceClaimsToken)
    {
        throw new NotImplementedException();
    }

    public static T ParseJwt<T>(string jwt, string publicKeyPem)
    {
        throw new NotImplementedException();
    }

    public static ClaimsToken ParseClaimsToken(string? token)
    {
        throw new NotImplementedException();
    }

    public static AuthorizationData ParseAuthorizationData(AuthorizationResponseContract contract)
    {
        throw new NotImplementedException();
    }
}
