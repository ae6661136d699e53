/*
 * Sends client requests to the gateway over a JsonRpc connection and tracks whether that
 * connection is still up. Login, token update and unreachable-site calls each build a contract and
 * go through BeginRequest, which stamps the API version, starts the call without awaiting it and
 * hands back a ControlChannelRequestHandler that a continuation completes later. Gateway failures
 * are turned into client exceptions by ConvertFromErrorCode, using the token ids stored by the
 * most recent login or token update. Connection starts as Connected and becomes Disconnected when
 * JsonRpc raises Disconnected or the object is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Base.Exceptions;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Tokens.Contracts;
using Shared.Communication;
using Shared.Debug;
using Shared.Extensions;
using StreamJsonRpc;
using Shared.Communication.Rpc;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.ControlChannel;

public class ControlChannelClient : IControlChannelClient, IDisposable
{
   /// <summary>
   /// Subscribes to the rpc's Disconnected event so that Connection flips as soon as the transport
   /// drops; Dispose removes this subscription.
   /// </summary>
   public ControlChannelClient(JsonRpc rpc, int apiVersion, string debugName)
   {
      Connection = Interfaces.Connection.Connected;
      _apiVersion = apiVersion;
      _debugName = debugName;
      _rpc = rpc;
      _rpc.Disconnected += HandleDisconnect;
   }

   /// <summary>
   /// Gateway error codes map by position: NoSession is 0, ServerError 1, InvalidMessage 2 and so
   /// on up to UntrustedClaimsTokenInvalid at 9. Any other code, including negative JSON-RPC codes,
   /// falls to the default branch of the conversion.
   /// </summary>
   private enum ControlChannelErrorCodes: int
   {
      NoSession, ServerError, InvalidMessage, ClaimsTokenInvalid, EntitlementTokenInvalid, ClaimsTokenExpired,
      EntitlementTokenExpired, EntitlementTokenRevoked, ClaimsTokenRevoked, UntrustedClaimsTokenInvalid
   };

   private readonly JsonRpc _rpc;
   private readonly int _apiVersion;
   private readonly string _debugName;
   /// <summary>
   /// These ids are only used to label token exceptions raised from a failed request, so they must
   /// be set before the request is sent.
   /// </summary>
   private string _claimsTokenId;
   private string _entitlementTokenId;

   public IControlChannelRequestHandler BeginLogin(ClaimsToken claimsToken, DeviceClaimsToken deviceClaimsToken, EntitlementToken entitlementToken)
   {
      Log.Debug(_debugName.CreateCallerLog($"Begin login request with '{claimsToken.Info.TokenId}'."));
      _claimsTokenId = claimsToken.Info.TokenId;
      _entitlementTokenId = entitlementToken.TokenInfo.TokenId;
      var authTokenContract = new AuthTokenContract()
      {
         ClaimsToken = claimsToken.Token,
         UntrustedClaimsToken = TokenParser.CreateDeviceClaimsToken(deviceClaimsToken),
         EntitlementToken = entitlementToken.Raw
      };
      // The result type is bool, but the handler only ever receives a success flag and possibly an
      // exception.
      return BeginRequest<bool>("login", authTokenContract);
   }

   public IControlChannelRequestHandler BeginUpdateTokens(ClaimsToken claimsToken, DeviceClaimsToken deviceClaimsToken, EntitlementToken entitlementToken)
   {
      Log.Debug(_debugName.CreateCallerLog($"Begin update-tokens request."));
      // A null token keeps the id from the earlier call, so a later token error still names the
      // last token that was sent; the null is still sent as an empty field in the contract.
      if (claimsToken is not null)
      {
         _claimsTokenId = claimsToken.Info.TokenId;
      }

      if (entitlementToken is not null)
      {
         _entitlementTokenId = entitlementToken.TokenInfo.TokenId;
      }
      var authTokenContract = new AuthTokenContract()
      {
         ClaimsToken = claimsToken?.Token,
         UntrustedClaimsToken = deviceClaimsToken == null ? null : TokenParser.CreateDeviceClaimsToken(deviceClaimsToken),
         EntitlementToken = entitlementToken?.Raw,
      };
      return BeginRequest<bool>("update-tokens", authTokenContract);
   }

   public void BeginSendUnreachableSites(IEnumerable<string> siteNames)
   {
      Log.Debug(_debugName.CreateCallerLog($"Begin send unreachable sites request."));
      var unreachableSites = new UnreachableSitesContract()
      {
         Sites = siteNames
      };
      // The handler that BeginRequest returns is not passed back to the caller here.
      BeginRequest<bool>("unreachable-sites", unreachableSites);
   }

   public Connection Connection { [ExcludeFromCodeCoverage] get; private set; }

   [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Will be disposed async.")]
   private ControlChannelRequestHandler BeginRequest<T>(string method, IGatewayContract data)
   {
      // The version is written into the caller's contract object before it is serialized.
      data.Version = _apiVersion;
      var handler = new ControlChannelRequestHandler(_debugName);
      var tokenSource = CommunicationHelper.GetTimeoutTokenSource();
      // The request is not awaited. The handler is returned at once and gets its result from this
      // continuation, which runs on the thread pool whatever the task's outcome and disposes the
      // timeout source. The result is always reported as a bool, whatever T is.
      _rpc.InvokeWithParameterObjectAsync<T>(method, data, tokenSource.Token).ContinueWith((task)
         =>
      {
         Log.Debug(_debugName.CreateCallerLog($"Request '{method}' completed."));
         tokenSource.Dispose();
         if (task.IsFaulted)
         {
            // The inner exception is preferred because task faults arrive wrapped in an
            // AggregateException; an exception that ConvertFromErrorCode does not recognise yields
            // a failed result with a null exception.
            var e = task.Exception.InnerException ?? task.Exception;
            handler.CreateRequest()(new AsyncRequestResult<bool>(false, ConvertFromErrorCode(e)), method);
         }
         else if (task.IsCanceled)
         {
            // Client timeout on request, connection up but no response from Gateway.
            handler.CreateRequest()(new AsyncRequestResult<bool>(false, new IOException()), method);
         }
         else
         {
            handler.CreateRequest()(new AsyncRequestResult<bool>(true, null), method);
         }
      }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
      return handler;
   }

   /// <summary>
   /// Only RpcException, RemoteInvocationException and ConnectionLostException are recognised; the
   /// first two are mapped by their numeric error code, and a lost connection becomes an
   /// IOException so it looks like the timeout case.
   /// </summary>
   private Exception ConvertFromErrorCode(Exception e)
   {
      return e switch
      {
         RpcException rpc => ConvertFromErrorCode((ControlChannelErrorCodes)rpc.RpcError.Code, rpc),
         RemoteInvocationException remoteInvocation => ConvertFromErrorCode((ControlChannelErrorCodes)remoteInvocation.ErrorCode, remoteInvocation),
         ConnectionLostException => new IOException(),
         _ => null
      };
   }

   /// <summary>
   /// Example: a remote error code of 5 casts to ClaimsTokenExpired and returns
   /// NewClaimsTokenRequiredException carrying the stored claims token id, while code 2
   /// (InvalidMessage) has no case and ends in the generic OperationFailedException.
   /// </summary>
   private Exception ConvertFromErrorCode(ControlChannelErrorCodes code, Exception e)
   {
      switch (code)
      {
         case ControlChannelErrorCodes.NoSession:
            return new SessionNotFoundException();
         case ControlChannelErrorCodes.ClaimsTokenInvalid:
            return new ClaimsTokenInvalidException(code.ToString(), e, _claimsTokenId);
         case ControlChannelErrorCodes.ClaimsTokenExpired:
         case ControlChannelErrorCodes.ClaimsTokenRevoked:
            return new NewClaimsTokenRequiredException(code.ToString(), e, _claimsTokenId);
         case ControlChannelErrorCodes.EntitlementTokenInvalid:
         case ControlChannelErrorCodes.EntitlementTokenExpired:
         case ControlChannelErrorCodes.EntitlementTokenRevoked:
            return new NewEntitlementTokenRequiredException(code.ToString(), e, _entitlementTokenId);
         case ControlChannelErrorCodes.UntrustedClaimsTokenInvalid:
            Log.Warn(_debugName.CreateCallerLog("Gateway did not accept the device claims."));
            return new InvalidDeviceClaimsException(code.ToString(), e);
         case ControlChannelErrorCodes.ServerError:
            return new OperationFailedException(_debugName.CreateCallerLog($"Internal Server Error on gateway. {e.Message}."), e);
         default:
            return new OperationFailedException(_debugName.CreateCallerLog($"Something is not right. {e.Message}."), e);
      }
   }

   /// <summary>
   ///    Underlying JsonRpc lost connection. Mark as disconnected.
   /// </summary>
   private void HandleDisconnect(object sender, JsonRpcDisconnectedEventArgs args)
   {
      Log.Debug(_debugName.CreateCallerLog("Control channel is disconnected."));
      if (args is not null)
      {
         var reason = $"Lost JSON-RPC connection: '{args.Description}' ('{args.Reason}')";
         // Stream errors are routine when the peer closes the connection, so they are logged at
         // debug level; every other reason is logged as a warning.
         if (args.Reason is DisconnectedReason.StreamError)
         {
            Log.Debug(reason);
         }
         else
         {
            Log.Warn(reason);
         }
      }

      Connection = Interfaces.Connection.Disconnected;
   }

   /// <summary>
   /// The handler is unsubscribed before the rpc is disposed and then called directly with null
   /// arguments, which skips the reason logging and only marks the connection as Disconnected.
   /// </summary>
   public void Dispose()
   {
      _rpc.Disconnected -= HandleDisconnect;
      _rpc.Dispose();
      HandleDisconnect(null, null);
   }
}
