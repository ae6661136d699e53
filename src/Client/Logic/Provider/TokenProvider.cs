/*
 * Holds the authentication data with its claims token and the authorization data with its
 * entitlement tokens, with a validity state for each. Setters derive validity from whether a token
 * is present, then raise update events that the site status provider uses to rebuild its
 * configuration. Token ids coming in from outside are matched against the current tokens to mark
 * them as needing refresh or expired.
 */
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;
using Shared.Client.Tokens;
using System;

namespace Shared.Client.Logic.Provider {
    public class TokenProvider : ITokenProvider {
        private AuthorizationData _authorizationData;
        private TokenValidity _claimsTokenValidity;
        private AuthenticationData _authenticationData;

        public event EntitlementTokensUpdated OnEntitlementTokensUpdated;
        public event ClaimsTokenUpdated OnClaimsTokenUpdated;
        public event Action OnClaimsTokenExpired;
        public TokenValidity EntitlementTokensValidity { get; set; }

        /// <summary>
        /// Raises OnClaimsTokenExpired on every assignment of Expired while authentication data is
        /// present, so repeated assignments raise it again. With no authentication data, expiry
        /// raises nothing.
        /// </summary>
        public TokenValidity ClaimsTokenValidity {
            get => _claimsTokenValidity;
            set {
                _claimsTokenValidity = value;
                if (_authenticationData != null && _claimsTokenValidity == TokenValidity.Expired) {
                    OnClaimsTokenExpired?.Invoke();
                }
            }
        }

        /// <summary>
        /// Validity is set before the update event, so handlers already see it. Null, or data
        /// without a claims token, gives Expired.
        /// </summary>
        public AuthenticationData AuthenticationData {
            get => _authenticationData;
            set {
                _authenticationData = value;
                ClaimsTokenValidity = value?.ClaimsToken == null ? TokenValidity.Expired : TokenValidity.Ok;
                OnClaimsTokenUpdated?.Invoke(value);
            }
        }
        /// <summary>
        /// Re-sends the current authorization data to listeners unchanged; does nothing when there
        /// is none.
        /// </summary>
        public void GatewaysUpdated() {
            if (AuthorizationData != null) {
                NotifyOnEntitlementTokensUpdated(AuthorizationData);
            }
        }

        /// <summary>
        /// Null clears the authentication data, and the Expired assignment runs first while the
        /// data still exists, so OnClaimsTokenExpired fires. A non-null token must keep the current
        /// distinguished name or InvalidClaimsTokenException is thrown; otherwise it replaces the
        /// token inside the existing authentication data. With no authentication data (after
        /// CleanUp) no session holds the token, and it is dropped.
        /// </summary>
        public ClaimsToken ClaimsToken {
            get => AuthenticationData?.ClaimsToken;
            set {
                if (value != null && AuthenticationData == null) {
                    return;
                }

                ClaimsTokenValidity = value == null ? TokenValidity.Expired : TokenValidity.Ok;

                if (value == null) {
                    AuthenticationData = null;
                    return;
                }

                if (ClaimsToken != null && ClaimsToken?.Info.DistinguishedName != value.Info.DistinguishedName) {
                    throw new InvalidClaimsTokenException("New claims token distinguished name mismatch with the old one. This is most likely due to user re-authenticating with different username or multiple users running Evsatix SDP on the same computer.");
                }

                AuthenticationData.ClaimsToken = value;
                OnClaimsTokenUpdated?.Invoke(AuthenticationData);
            }
        }

        /// <summary>
        /// Validity is derived from the token list before storing. The event fires only for
        /// non-null data, so clearing raises nothing.
        /// </summary>
        public AuthorizationData AuthorizationData {
            get => _authorizationData;
            set {
                EntitlementTokensValidity = value?.Tokens == null ? TokenValidity.Expired : TokenValidity.Ok;
                _authorizationData = value;
                NotifyOnEntitlementTokensUpdated(value);
            }
        }

        public (string, string, string, string)? SendLogs { get; set; }

        /// <summary>
        /// Clearing the claims token first also drops the authentication data; the authorization
        /// data is cleared after.
        /// </summary>
        public void CleanUp() {
            ClaimsToken = null;
            AuthorizationData = null;
        }

        /// <summary>
        /// Only the current claims token's id marks it as NeedsRefresh; any other id returns false
        /// and changes nothing.
        /// </summary>
        public bool RefreshClaimsToken(string tokenId) {
            var claimsTokenId = ClaimsToken?.Info.TokenId;
            if (claimsTokenId != tokenId) {
                return false;
            }
            ClaimsTokenValidity = TokenValidity.NeedsRefresh;
            return true;
        }

        public bool UpdateTokenId(string tokenId, int timeLeft) {
            Log.Debug($"UpdateTokenId '{tokenId}'");

            // A time left of 0 means Expired; any other value, negative included, means
            // NeedsRefresh.
            TokenValidity validity = timeLeft == 0 ? TokenValidity.Expired : TokenValidity.NeedsRefresh;

            // A claims token match also sets the entitlement validity, but an entitlement match
            // sets only its own.
            if (CheckIfTokenIdMatchClaimsToken(tokenId)) {
                ClaimsTokenValidity = validity;
                EntitlementTokensValidity = validity;
                return true;
            }

            if (CheckIfTokenIdMatchEntitlementToken(tokenId)) {
                EntitlementTokensValidity = validity;
                return true;
            }
            Log.Info("Token has already been updated. Nothing more to do.");
            return false;
        }

        /// <summary>
        /// First token for the named site, or null when none matches or there is no authorization
        /// data.
        /// </summary>
        public EntitlementToken GetEntitlementToken(string site) {
            return AuthorizationData?.Tokens?.Find(token => token.SiteInfo.Name == site);
        }

        private bool CheckIfTokenIdMatchClaimsToken(string tokenId) {
            Log.Debug($"Incoming tokenId '{tokenId}', current claimsTokenId '{ClaimsToken?.Info.TokenId}'");
            return ClaimsToken?.Info.TokenId == tokenId;
        }

        private bool CheckIfTokenIdMatchEntitlementToken(string tokenId) {
            foreach (var entitlementToken in AuthorizationData?.Tokens ?? []) {
                Log.Debug($"Incoming TokenId '{tokenId}', current entitlementTokenId '{entitlementToken.TokenInfo.TokenId}'");

                if (entitlementToken.TokenInfo.TokenId == tokenId) {
                    return true;
                }
            }

            return false;
        }

        private void NotifyOnEntitlementTokensUpdated(AuthorizationData authorizationData) {
            if (authorizationData != null) {
                OnEntitlementTokensUpdated?.Invoke(authorizationData);
            }
        }
    }
}
