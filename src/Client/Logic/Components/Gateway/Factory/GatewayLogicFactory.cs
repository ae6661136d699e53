/*
 * Builds a GatewayLogic for one gateway of one site, finding both by name in the current
 * authorization data. When the authorization data, the site or the gateway is missing, it returns
 * null instead of throwing. Each result gets a new control channel factory carrying the site's API
 * version and the shared providers, plus its own reconnect and keepalive timers.
 */
using Shared.Base.Stream.Interfaces;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel.Factory;
using Shared.Client.Logic.Components.Controller.Interface;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Gateway.Factory;

public class GatewayLogicFactory(
    ITextMessageCommunicationFactory vpnCommunicationFactory,
    ITokenProvider tokenProvider,
    IDeviceClaimsTokenConsumer deviceTokenConsumer,
    ISiteStatusProvider siteStatusProvider,
    IRemedyConsumer remedyConsumer,
    LogPackageHandler logPackageHandler,
    IRemedyActionHandler remedyActionHandler)
    : IGatewayLogicFactory
{
    public IGatewayLogic? CreateGatewayLogic(string siteId, string gatewayName, string debugName,  ClientAppSource clientAppSource)
    {
        // Find returns the first token whose site name matches; a null AuthorizationData makes the
        // whole chain null.
        var entitlementToken = tokenProvider.AuthorizationData?.Tokens.Find(token => token.SiteInfo.Name == siteId);
        var gateway = entitlementToken?.SiteInfo.Gateways.Find(gateway => gateway.Name == gatewayName);

        if (gateway == null)
        {
            return null; // The gateway must have been removed since last authorization.
        }

        // entitlementToken cannot be null here, because a non-null gateway was reached through it.
        var controlChannelFactory = new ControlChannelFactory(entitlementToken!.SiteInfo.ApiVersion, siteId, gatewayName, debugName, vpnCommunicationFactory, remedyConsumer, siteStatusProvider, tokenProvider, clientAppSource, logPackageHandler, remedyActionHandler);
        // New timers for every gateway logic, so backoff state is never shared; reconnect spans 1
        // to 30 and keepalive 3 to 10 by their named arguments.
        var reconnectTimer = new RetryTimerIncreasing(minSeconds: 1, maxSeconds: 30);
        var keepaliveTimer = new RetryTimerIncreasing(minSeconds: 3, maxSeconds: 10);
        Log.Info(debugName.CreateCallerLog("Connected to '" + gatewayName + "'"));
        return new GatewayLogic(siteId, gatewayName, debugName, controlChannelFactory, tokenProvider, deviceTokenConsumer, reconnectTimer, keepaliveTimer);
    }

    public int GetNumberOfGateways(string siteId)
    {
        var entitlementToken = tokenProvider.AuthorizationData?.Tokens.Find(token => token.SiteInfo.Name == siteId);
        // With no authorization data or an unknown site name the count is 0; with a matching site
        // it is that site's gateway list count.
        return entitlementToken?.SiteInfo.Gateways.Count ?? 0;
    }
}
