/*
 * Awaitable callback for OnEntitlementTokensUpdated that is given the authorization data.
 */
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public delegate Task EntitlementTokensUpdated(AuthorizationData authorizationData);
}
