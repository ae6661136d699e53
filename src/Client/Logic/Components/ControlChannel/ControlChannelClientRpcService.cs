/*
 * Handles JSON-RPC calls that the gateway makes to the client on the control channel. Each method
 * except AppUpdate receives its whole payload as one JsonNode, turns it into a contract through
 * ConvertToContract, logs it, and passes a typed object to the IControlChannelRemedyEvents
 * receiver given in the constructor. Remedy prompts await the receiver, while notifications call
 * it synchronously. A payload that deserializes to null, or a failure while collecting logs, goes
 * back to the gateway as a RemoteInvocationException carrying a JSON-RPC error code.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Debug;
using Shared.Utility.Json;
using StreamJsonRpc;

namespace Shared.Client.Logic.Components.ControlChannel;

/// <summary>
/// Json Rpc method and event names for the client attached to its control channel connection. Gateway methods should be called on this jsonrpc connection. Named parameters must follow contract param names in gateway code.
/// </summary>
/// <remarks>
/// Any methods on this class are reserved and should only be called by the gateway.
/// </remarks>
public class ControlChannelClientRpcService
{
   private readonly IControlChannelRemedyEvents _receiver;

   public ControlChannelClientRpcService(IControlChannelRemedyEvents receiver)
   {
      _receiver = receiver;
   }

   [JsonRpcMethod("gateway-config-relay", UseSingleObjectParameterDeserialization = true)]
   public void GatewayConfigRelay(JsonNode node)
   {
      var contract = ConvertToContract<GatewayConfigRelayContract>(node);
      Log.Debug($"Received gateway config relay with '{contract.Gateways.Count}' gateways");
      // The list of gateways from the contract is handed to the receiver as it is.
      _receiver.HandleGatewayConfigRelay(new GatewayConfigRelay(contract.Gateways));
   }

   [JsonRpcMethod("remedy-actions-one-of", UseSingleObjectParameterDeserialization = true)]
   public async Task RemedyActionsOneOfAsync(JsonNode node)
   {
      // Actions are handled one at a time in payload order, and each handler is awaited before the
      // next starts; every action carries the group id and the contract's display name so the
      // receiver can tie them together.
      var contract = ConvertToContract<OneOfContract>(node);
      Log.Debug($"Received one-of with groupId: '{contract.GroupId}', actionCount: {contract.Actions.Count}");
      foreach (var action in contract.Actions)
      {
         // Action types not listed here are skipped without any log or error.
         switch (action.Type)
         {
            case "display-message":
               await _receiver.HandleDisplayMessageAsync(new RemedyDisplayMessage(action.Message, action.ActionIdentifier, contract.GroupId));
               break;
            case "otp-authentication":
               // The provider id is parsed with new Guid, so a missing or malformed id throws here
               // and stops the remaining actions of the group.
               await _receiver.HandleOtpAsync(new RemedyOtp(action.Message,
                  new RemedyProperties(action.ClaimSuffix, new Guid(action.ProviderId), contract.DisplayName), action.ActionIdentifier, contract.GroupId));
               break;
            case "password-authentication":
               await _receiver.HandleEnterPasswordAsync(new RemedyEnterPassword(action.Message,
                  new RemedyProperties(action.ClaimSuffix, action.ProviderId, contract.DisplayName), action.ActionIdentifier, contract.GroupId));
               break;
            case "reason":
               // Reason prompts have no provider, so Guid.Empty is passed in its place.
               await _receiver.HandleReasonAsync(new RemedyReason(action.Message,
                  new RemedyProperties(action.ClaimSuffix, Guid.Empty, contract.DisplayName), action.ActionIdentifier, contract.GroupId));
               break;
         }
      }
   }

   [JsonRpcMethod("display-message", UseSingleObjectParameterDeserialization = true)]
   public async Task DisplayMessageAsync(JsonNode node)
   {
      var contract = ConvertToContract<DisplayMessageContract>(node);
      Log.Debug($"Display Message '{contract.Message}'");
      // A standalone message belongs to no group, so the group id is null; the same holds for the
      // other single remedy methods below.
      await _receiver.HandleDisplayMessageAsync(new RemedyDisplayMessage(contract.Message,
         contract.ActionIdentifier, null));
   }

   [JsonRpcMethod("otp-authentication", UseSingleObjectParameterDeserialization = true)]
   public async Task OtpAuthenticationAsync(JsonNode node)
   {
      var contract = ConvertToContract<RemedyContract>(node);
      Log.Debug($"On Otp '{contract.ProviderId}'");
      // As in the one-of path, new Guid throws if the provider id is not a valid GUID string.
      await _receiver.HandleOtpAsync(new RemedyOtp(contract.Message, new RemedyProperties(contract.ClaimSuffix, new Guid(contract.ProviderId), ParseRemedyName(contract)), contract.ActionIdentifier, null));
   }

   [JsonRpcMethod("password-authentication", UseSingleObjectParameterDeserialization = true)]
   public async Task PasswordAuthenticationAsync(JsonNode node)
   {
      var contract = ConvertToContract<RemedyContract>(node);
      Log.Debug($"On EnterPassword '{contract.Message}'");
      await _receiver.HandleEnterPasswordAsync(new RemedyEnterPassword(contract.Message, new RemedyProperties(contract.ClaimSuffix, contract.ProviderId, ParseRemedyName(contract)), contract.ActionIdentifier, null));
   }

   [JsonRpcMethod("reason", UseSingleObjectParameterDeserialization = true)]
   public async Task ReasonAsync(JsonNode node)
   {
      var contract = ConvertToContract<RemedyContract>(node);
      Log.Debug($"On Reason '{contract.Message}'");
      await _receiver.HandleReasonAsync(new RemedyReason(contract.Message, new RemedyProperties(contract.ClaimSuffix, Guid.Empty, ParseRemedyName(contract)), contract.ActionIdentifier, null));
   }

   [JsonRpcMethod("token-renewal-notification", UseSingleObjectParameterDeserialization = true)]
   public void TokenRenewalNotification(JsonNode node)
   {
      var contract = ConvertToContract<TokenRenewalNotificationContract>(node);
      Log.Debug($"On Token renewal notification '{contract.Id}'");
      // TimeLeft is passed through unchanged; this method does not interpret it.
      _receiver.HandleTokenRenewal(new TokenRenewal(contract.Id, contract.TimeLeft));
   }

   [JsonRpcMethod("token-revocation", UseSingleObjectParameterDeserialization = true)]
   public void TokenRevocation(JsonNode node)
   {
      var contract = ConvertToContract<TokenRevocationContract>(node);
      Log.Debug($"On Token revocation notification '{contract.Id}'");
      _receiver.HandleTokenRevocation(new TokenRevocation(contract.Id, contract.Reason, contract.TimeLeft));
   }

   [JsonRpcMethod("session-removed", UseSingleObjectParameterDeserialization = true)]
   public void SessionRemoved(JsonNode node)
   {
      var contract = ConvertToContract<SessionRemovedContract>(node);
      Log.Debug($"On Session removed notification '{contract.Reason}'");
      _receiver.HandleSessionRemoved(new SessionRemoved(contract.Reason));
   }

   /// <summary>
   /// Without single-object deserialization the argument is bound by normal parameter binding and
   /// does not go through ConvertToContract, so there is no null check on apps.
   /// </summary>
   [JsonRpcMethod("app-update")]
   public void AppUpdate(Dictionary<string, AppContract> apps)
   {
#pragma warning disable CA2254
      // The check keeps the dictionary from being serialized to JSON when debug logging is off.
      if (Log.IsDebugEnabled)
      {
         Log.Debug($"On Apps Update notification '{Serializer.ToJson(apps)}'");
      }
#pragma warning restore CA2254

      _receiver.HandleAppUpdate(new AppsContract { Apps = apps });
   }

   [JsonRpcMethod("send-logs", UseSingleObjectParameterDeserialization = true)]
   public void SendLogs(JsonNode node)
   {
#pragma warning disable CA2254
      if (Log.IsDebugEnabled)
      {
         Log.Debug($"On Send Logs notification '{Serializer.ToJson(node)}'");
      }
#pragma warning restore CA2254

      // Deserialization runs after the debug log, so a payload that fails to convert is still
      // logged in full first.
      var contract = ConvertToContract<SendLogsContract>(node);
      try
      {
         // The catch order matters: NotImplementedException must be caught first, or the general
         // handler would report it as a collection failure instead of as unsupported.
         _receiver.HandleSendLogs(contract.Id, contract.Hostname);
      }
      catch (NotImplementedException)
      {
         // The distinct code -33000 lets the gateway tell a client without log collection apart
         // from one where collection failed, which uses -32000.
         throw new RemoteInvocationException("Log collection is not supported on this Client.", -33000, (object?)null);
      }
      catch (Exception e)
      {
         Log.Error("Failed to collect logs. " + e);
         throw new RemoteInvocationException("Failed to collect logs. " + e.Message, -32000, (object?)null);
      }
   }

   /// <summary>
   /// Name wins when it has text; an empty or null Name falls back to DisplayName, which may itself
   /// be null.
   /// </summary>
   private static string ParseRemedyName(RemedyContract contract)
   {
      return string.IsNullOrEmpty(contract.Name) ? contract.DisplayName : contract.Name;
   }

   /// <summary>
   /// JsonSerializer.Deserialize returns null for a JSON null payload; that case is rejected with
   /// -32600, the JSON-RPC Invalid Request code. Malformed JSON for the contract type throws from
   /// the serializer instead of reaching this check.
   /// </summary>
   private static T ConvertToContract<T>(JsonNode node)
   {
      var contract = JsonSerializer.Deserialize<T>(node);
      if (contract is not null)
      {
         return contract;
      }

      Log.Warn("Failed to convert control channel contract.");
      throw new RemoteInvocationException("Invalid request", -32600, (object?)null);
   }
}
