/*
 * A disposable control channel client that reports whether it is connected. Login and token
 * updates each send the claims, device claims and entitlement tokens and return a request handler,
 * and unreachable sites are sent by name.
 */
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces;

public interface IControlChannelClient : IDisposable
{
    Connection Connection { get; }
    IControlChannelRequestHandler BeginLogin(ClaimsToken claimsToken, DeviceClaimsToken deviceClaimsToken, EntitlementToken entitlementToken);
    IControlChannelRequestHandler BeginUpdateTokens(ClaimsToken claimsToken, DeviceClaimsToken deviceClaimsToken, EntitlementToken entitlementToken);
    void BeginSendUnreachableSites(IEnumerable<string> siteNames);
}
