/*
 * Callback for OnClaimsTokenUpdated; its authentication data may be null.
 */
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public delegate void ClaimsTokenUpdated(AuthenticationData? authenticationData);
}
