/*
 * Lists what a gateway's control channel can ask of the client. Only the four remedy handlers
 * return tasks, and the other handlers return nothing. In ControlChannelFactory, a gateway relay
 * replaces the site's gateways and sends the authorization data round again. A removed session
 * forces a reconnect, and a send-logs request blocks until the log package is saved and uploaded.
 */
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.ControlChannel.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces;

public interface IControlChannelRemedyEvents
{
    void HandleGatewayConfigRelay(GatewayConfigRelay gatewayConfigRelay);
    Task HandleDisplayMessageAsync(RemedyDisplayMessage remedy);
    Task HandleOtpAsync(RemedyOtp remedy);
    Task HandleEnterPasswordAsync(RemedyEnterPassword remedy);
    Task HandleReasonAsync(RemedyReason remedy);
    void HandleTokenRenewal(TokenRenewal tokenRenewal);
    void HandleTokenRevocation(TokenRevocation tokenRevocation);
    void HandleSessionRemoved(SessionRemoved sessionRemoved);
    void HandleAppUpdate(AppsContract apps);
    void HandleSendLogs(string id, string hostname);
}
