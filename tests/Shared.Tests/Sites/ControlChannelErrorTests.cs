using Nerdbank.Streams;
using Shared.Base.Exceptions;
using Shared.Client.Logic.Components.ControlChannel;
using Shared.Client.Tokens;
using Shared.Communication;
using StreamJsonRpc;
using Xunit;

namespace Shared.Tests.Sites;

public class ControlChannelErrorTests
{
    /// <summary>
    /// A gateway that refuses every login with one error code.
    /// </summary>
    private class RefusingGateway(int code)
    {
        [JsonRpcMethod("login", UseSingleObjectParameterDeserialization = true)]
        public bool Login(object tokens) => throw new LocalRpcException($"Refused with {code}.") { ErrorCode = code };
    }

    /// <summary>
    /// A gateway that stays connected but never answers.
    /// </summary>
    private class SilentGateway
    {
        [JsonRpcMethod("update-tokens", UseSingleObjectParameterDeserialization = true)]
        public async Task<bool> UpdateTokens(object tokens, CancellationToken cancellation)
        {
            await Task.Delay(Timeout.Infinite, cancellation);
            return true;
        }
    }

    [Fact]
    public async Task ARequestTheGatewayNeverAnswersTimesOut()
    {
        var (clientStream, gatewayStream) = FullDuplexStream.CreatePair();
        using var gateway = JsonRpc.Attach(gatewayStream, new SilentGateway());
        var rpc = new JsonRpc(clientStream);
        rpc.StartListening();
        using var client = new ControlChannelClient(rpc, 1, "test");

        var request = client.BeginUpdateTokens(null, null, null);
        await SitesTestHelpers.WaitUntilAsync(request.ResultCollected, CommunicationHelper.DefaultTimeoutMilliseconds / 1000 + 10);
        Assert.Throws<IOException>(() => request.GetResult());
    }

    [Theory]
    [InlineData(0, typeof(SessionNotFoundException), null)]
    [InlineData(1, typeof(OperationFailedException), null)]
    [InlineData(2, typeof(OperationFailedException), null)]
    [InlineData(3, typeof(ClaimsTokenInvalidException), "claims-id")]
    [InlineData(4, typeof(NewEntitlementTokenRequiredException), "entitlement-id")]
    [InlineData(5, typeof(NewClaimsTokenRequiredException), "claims-id")]
    [InlineData(6, typeof(NewEntitlementTokenRequiredException), "entitlement-id")]
    [InlineData(7, typeof(NewEntitlementTokenRequiredException), "entitlement-id")]
    [InlineData(8, typeof(NewClaimsTokenRequiredException), "claims-id")]
    [InlineData(9, typeof(InvalidDeviceClaimsException), null)]
    [InlineData(42, typeof(OperationFailedException), null)]
    public async Task GatewayErrorCodesSurfaceAsTheExceptionsTheGatewayLogicHandles(int code, Type expected, string? tokenId)
    {
        var (clientStream, gatewayStream) = FullDuplexStream.CreatePair();
        using var gateway = JsonRpc.Attach(gatewayStream, new RefusingGateway(code));
        var rpc = new JsonRpc(clientStream);
        rpc.StartListening();
        using var client = new ControlChannelClient(rpc, 1, "test");

        var request = client.BeginLogin(new ClaimsToken("claims", new ClaimsTokenInfo { TokenId = "claims-id" }), null!,
            new EntitlementToken("entitlement", new EntitlementTokenInfo { TokenId = "entitlement-id" }, null!, null!));
        await SitesTestHelpers.WaitUntilAsync(request.ResultCollected);

        var error = Assert.Throws(expected, () => request.GetResult());
        if (tokenId != null)
        {
            Assert.Equal(tokenId, expected.GetProperty("TokenId")!.GetValue(error));
        }
    }
}
