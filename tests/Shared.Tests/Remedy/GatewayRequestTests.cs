using System.IO.Compression;
using System.Text.Json.Nodes;
using ControllerStandIn;
using Shared.Tests.Controller;
using StreamJsonRpc;
using Xunit;

namespace Shared.Tests.Remedy;

/// <summary>
/// What a gateway asks of the client besides the prompts, through the control channel's RPC
/// service as GatewayLogicFactory builds its channel.
/// </summary>
public class GatewayRequestTests(StandInFixture fixture) : IClassFixture<StandInFixture>
{
    private readonly StandIn _standIn = fixture.StandIn;

    /// <summary>
    /// The log package reaches the controller under the gateway's id; once the controller refuses
    /// the session, the gateway hears that the logs could not be collected.
    /// </summary>
    [Fact]
    public async Task SendLogsUploadsTheLogPackageToTheController()
    {
        var session = await PromptSession.LogInAsync(_standIn, "alice");
        session.Gateway.SendLogs(JsonNode.Parse("""{"id": "req-7", "hostname": "localhost"}""")!);

        var upload = Assert.Single(Directory.GetFiles(Path.Combine(_standIn.DataDirectory, "logs"), "req-7-localhost-*.zip"));
        using (var zip = ZipFile.OpenRead(upload))
        {
            Assert.Contains(zip.Entries, entry => entry.Name == "settings.json");
        }

        session.Client.Api.Logout();
        var refused = Assert.Throws<RemoteInvocationException>(() =>
            session.Gateway.SendLogs(JsonNode.Parse("""{"id": "req-8", "hostname": "localhost"}""")!));
        Assert.Equal(-32000, refused.ErrorCode);
        Assert.StartsWith("Failed to collect logs.", refused.Message);
    }
}
