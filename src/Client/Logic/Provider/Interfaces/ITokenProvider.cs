/*
 * Holds the authentication and authorization data, the claims token, and the validity of the
 * claims and entitlement tokens. It raises events on updates and when the claims token expires.
 * The refresh and token id updates take a token id and report success as a bool, and timeLeft
 * defaults to -1.
 */
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface ITokenProvider
    {
        event ClaimsTokenUpdated OnClaimsTokenUpdated;
        event EntitlementTokensUpdated OnEntitlementTokensUpdated;
        event Action OnClaimsTokenExpired;
        AuthenticationData AuthenticationData { get; set; }
        AuthorizationData AuthorizationData { get; set; }
        ClaimsToken ClaimsToken { get; set; }
        TokenValidity ClaimsTokenValidity { get; set; }
        TokenValidity EntitlementTokensValidity { get; set; }
        bool RefreshClaimsToken(string tokenId);
        bool UpdateTokenId(string tokenId, int timeLeft = -1);
        EntitlementToken GetEntitlementToken(string site);
        void GatewaysUpdated();
        void CleanUp();
    }
}
