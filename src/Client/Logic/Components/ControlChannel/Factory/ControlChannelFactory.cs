using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Controller.Interface;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Communication.Rpc.Factory;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.ControlChannel.Factory;

/// <summary>
/// Opens the control channel of one gateway of one site over the site's text channel, and
/// receives what that gateway asks of the client: remedies go to the remedy consumer, token
/// notices to the token provider, apps to the site's app source.
/// </summary>
public class ControlChannelFactory : IControlChannelFactory, IControlChannelRemedyEvents
{
    private readonly int _apiVersion;
    private readonly string _siteId;
    private readonly string _gatewayName;
    private readonly string _debugName;
    private readonly ITextMessageCommunicationFactory _communicationFactory;
    private readonly IRemedyConsumer _remedyConsumer;
    private readonly ISiteStatusProvider _siteStatusProvider;
    private readonly ITokenProvider _tokenProvider;
    private readonly ClientAppSource _clientAppSource;
    private readonly LogPackageHandler _logPackageHandler;
    private readonly IRemedyActionHandler _remedyActionHandler;
    private IGatewayLogic? _gatewayLogic;

    public ControlChannelFactory(int apiVersion, string siteId, string gatewayName, string debugName, ITextMessageCommunicationFactory communicationFactory, IRemedyConsumer remedyConsumer, ISiteStatusProvider siteStatusProvider, ITokenProvider tokenProvider, ClientAppSource clientAppSource, LogPackageHandler logPackageHandler, IRemedyActionHandler remedyActionHandler)
    {
        _apiVersion = apiVersion;
        _siteId = siteId;
        _gatewayName = gatewayName;
        _debugName = debugName;
        _communicationFactory = communicationFactory;
        _remedyConsumer = remedyConsumer;
        _siteStatusProvider = siteStatusProvider;
        _tokenProvider = tokenProvider;
        _clientAppSource = clientAppSource;
        _logPackageHandler = logPackageHandler;
        _remedyActionHandler = remedyActionHandler;
    }

    /// <summary>
    /// An IOException while the site's tunnel to this gateway is not up; the gateway logic retries.
    /// </summary>
    public IControlChannelClient CreateControlChannelClient(IGatewayLogic gatewayLogic)
    {
        if (!_siteStatusProvider.IsLoggedInToGateway(_gatewayName))
        {
            throw new IOException($"The tunnel of site '{_siteId}' to gateway '{_gatewayName}' is not up.");
        }

        _gatewayLogic = gatewayLogic;
        var rpc = JsonRpcFactory.CreateJsonRpc(_communicationFactory.Create(_siteId), _debugName, new ControlChannelClientRpcService(this));
        rpc.StartListening();
        return new ControlChannelClient(rpc, _apiVersion, _debugName);
    }

    /// <summary>
    /// The channel is going away: the apps its gateway announced go with it.
    /// </summary>
    public void CleanUp()
    {
        _gatewayLogic = null;
        _clientAppSource.Update(null);
    }

    /// <summary>
    /// The relayed gateways replace the site's gateways, and the unchanged authorization data is
    /// sent round again so that the site configuration is rebuilt with them.
    /// </summary>
    public void HandleGatewayConfigRelay(GatewayConfigRelay gatewayConfigRelay)
    {
        var siteInfo = _tokenProvider.GetEntitlementToken(_siteId)?.SiteInfo;
        if (siteInfo == null)
        {
            return;
        }

        var protocol = siteInfo.Gateways.FirstOrDefault()?.VpnProtocol;
        siteInfo.Gateways.Clear();
        siteInfo.Gateways.AddRange(gatewayConfigRelay.Gateways.Select(gateway => new EntitlementSiteGateway
        {
            Name = gateway.Name,
            Host = gateway.Host,
            VpnProtocol = protocol,
            Weight = gateway.Weight
        }));
        _tokenProvider.GatewaysUpdated();
    }

    public Task HandleDisplayMessageAsync(RemedyDisplayMessage remedy) => _remedyConsumer.ConsumeAsync(remedy);

    public Task HandleOtpAsync(RemedyOtp remedy) => _remedyConsumer.ConsumeAsync(remedy);

    public Task HandleEnterPasswordAsync(RemedyEnterPassword remedy) => _remedyConsumer.ConsumeAsync(remedy);

    public Task HandleReasonAsync(RemedyReason remedy) => _remedyConsumer.ConsumeAsync(remedy);

    public void HandleTokenRenewal(TokenRenewal tokenRenewal)
    {
        _tokenProvider.UpdateTokenId(tokenRenewal.Id, tokenRenewal.TimeLeft);
    }

    public void HandleTokenRevocation(TokenRevocation tokenRevocation)
    {
        Log.Warn(_debugName.CreateCallerLog($"Token '{tokenRevocation.Id}' is revoked in {tokenRevocation.TimeLeft} s: {tokenRevocation.Reason}"));
        _tokenProvider.UpdateTokenId(tokenRevocation.Id, tokenRevocation.TimeLeft);
    }

    /// <summary>
    /// The gateway dropped this client's session, so the channel logs in again.
    /// </summary>
    public void HandleSessionRemoved(SessionRemoved sessionRemoved)
    {
        Log.Warn(_debugName.CreateCallerLog($"Session removed by the gateway: {sessionRemoved.Reason}"));
        _gatewayLogic?.ForceReconnect();
    }

    public void HandleAppUpdate(AppsContract apps)
    {
        _clientAppSource.Update(apps.Apps);
    }

    /// <summary>
    /// The log package goes to this session's controller under the gateway's id, and the upload
    /// deletes it. The gateway's request waits for it, so that a failure is its answer.
    /// </summary>
    public void HandleSendLogs(string id, string hostname)
    {
        Log.Info(_debugName.CreateCallerLog($"The gateway asks for the logs as '{id}'."));
        var zipPath = _logPackageHandler.SaveLogsAsync().GetAwaiter().GetResult();
        _remedyActionHandler.UploadLogsAsync(id, hostname, zipPath).GetAwaiter().GetResult();
    }
}
