using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Client;
using Shared.Tests.Controller;
using Shared.Tests.Sites;
using Xunit;

namespace Shared.Tests.Headless;

/// <summary>
/// The headless service as `client --headless` starts it, called by a configurator over its Unix
/// socket, one JSON-RPC request per line and connection.
/// </summary>
internal sealed class HeadlessService : IAsyncDisposable
{
    /// <summary>
    /// Cancelled on disposal to end the headless run.
    /// </summary>
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// The running service task, left unawaited while the test calls the socket and awaited only on
    /// disposal.
    /// </summary>
    private readonly Task _run;
    private readonly string _socket;
    /// <summary>
    /// Listens on driver.sock in the same data folder and is disposed only after the service has
    /// stopped.
    /// </summary>
    private readonly ConnectSitesTests.DriverStandInRun _driver;

    public HeadlessService()
    {
        // The folder is exposed through Data so that tests can place files, such as certificates,
        // where the service looks for them.
        var data = Data = Directory.CreateTempSubdirectory().FullName;
        _socket = Path.Combine(data, "service.sock");
        _driver = new ConnectSitesTests.DriverStandInRun(Path.Combine(data, "driver.sock"));
        // The arguments are parsed as the command line would be. The app configuration is built
        // first because the logic factory needs it, and the headless app needs both.
        var options = ClientOptions.Parse(["--headless", "--socket", _socket, "--data", data]);
        var appConfig = ClientStart.CreateAppConfiguration(options);
        var logicFactory = ClientStart.CreateLogicFactory(options, appConfig);
        _run = ClientStart.RunHeadlessAsync(ClientStart.CreateHeadlessApp(options, appConfig, logicFactory), logicFactory, _stop.Token);
    }

    public string Data { get; }

    public async Task<JsonNode?> CallAsync(string method, object? parameters = null)
    {
        using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        // The service may not have bound its socket yet. The filter catches failures on attempts 0
        // to 49 with 100 ms pauses, so a failure on attempt 50 escapes after roughly five seconds.
        for (var attempt = 0; !socket.Connected; attempt++)
        {
            try
            {
                await socket.ConnectAsync(new UnixDomainSocketEndPoint(_socket));
            }
            catch (SocketException) when (attempt < 50)
            {
                await Task.Delay(100);
            }
        }
        await using var stream = new NetworkStream(socket);
        // A fixed id suffices because each connection carries a single request.
        var request = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = 1, ["method"] = method };
        if (parameters != null)
        {
            // Without parameters the params member is left out entirely rather than sent as null.
            request["params"] = JsonSerializer.SerializeToNode(parameters);
        }
        // The trailing newline ends the request line the service reads.
        await stream.WriteAsync(Encoding.UTF8.GetBytes(request.ToJsonString() + "\n"));
        // The read waits at most 10 s and throws a TimeoutException if no line arrives.
        var line = await new StreamReader(stream).ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10));
        var response = JsonNode.Parse(line!)!;
        // Any JSON-RPC error fails the test; a missing result is returned as null.
        Assert.Null(response["error"]);
        return response["result"];
    }

    public async Task<JsonNode> StatusUntilAsync(Func<JsonNode, bool> condition)
    {
        // The status is polled up to 101 times, 200 ms apart, for about 20 s. The last status is
        // returned even if the condition never held, so the caller's assertion shows the actual
        // state.
        for (var attempt = 0; ; attempt++)
        {
            var status = (await CallAsync("get-status"))!;
            if (condition(status) || attempt == 100)
            {
                return status;
            }
            await Task.Delay(200);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The service is stopped and given 10 s to finish before the driver it uses is disposed.
        _stop.Cancel();
        await _run.WaitAsync(TimeSpan.FromSeconds(10));
        await _driver.DisposeAsync();
    }
}

public class HeadlessServiceTests(StandInFixture controller) : IClassFixture<StandInFixture>
{
    /// <summary>
    /// A property, so each use builds a new anonymous object; its lower-case member names become
    /// the JSON parameter names.
    /// </summary>
    private object AliceConfig => new
    {
        profileLink = controller.StandIn.ProfileLink("local"), username = "alice", password = "alice-password"
    };

    [Fact]
    public async Task GetStatusBeforeAnyConfigurationWaitsForIt()
    {
        await using var service = new HeadlessService();

        var status = (await service.CallAsync("get-status"))!;

        Assert.Equal("Waiting for configuration", (string?)status["status"]);
        Assert.Null(status["errors"]);
    }

    [Fact]
    public async Task SendConfigStoresItAndLogsInByItself()
    {
        await using var service = new HeadlessService();

        var response = (await service.CallAsync("send-config", AliceConfig))!;

        Assert.True((bool)response["success"]!);
        // The fourth entry of results carries the notice that the configuration will be applied.
        Assert.Equal("The client is going to apply the new configuration. Check client status to see the result.",
            (string?)response["results"]![3]!["response"]);
        // Login happens after send-config returns, so the test polls for Connected.
        var status = await service.StatusUntilAsync(s => (string?)s["status"] == "Connected");
        Assert.Equal("Connected", (string?)status["status"]);
    }

    [Fact]
    public async Task SendConfigWithACertificateSignsInWithItUnlockedByItsPassword()
    {
        await using var service = new HeadlessService();
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "frank.p12");
        using (var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true }))
        {
            // The response body, a certificate for frank protected by pin 1234, is saved as
            // frank.p12; the same pin is sent later as the certificate password.
            await File.WriteAllBytesAsync(path, await (await http.PostAsJsonAsync(
                $"https://localhost:{controller.StandIn.Port}/admin/user-certificate",
                new { username = "frank", pin = "1234" })).Content.ReadAsByteArrayAsync());
        }

        await service.CallAsync("send-config", new
        {
            profileLink = controller.StandIn.ProfileLink("corp-cert"), authenticationCertificatePath = path,
            authenticationCertificatePassword = "1234"
        });

        var status = await service.StatusUntilAsync(s => (string?)s["status"] == "Connected");
        Assert.Equal("Connected", (string?)status["status"]);
        // The corp-cert profile signs in with two sites listed.
        Assert.Equal(2, status["siteDetails"]!.AsArray().Count);

        // Without a path, the certificate of this machine with the configured common name.
        File.Copy(path, Path.Combine(Directory.CreateDirectory(Path.Combine(service.Data, "certificates")).FullName, "frank.p12"));
        // The stored configuration is removed before switching from a certificate path to a
        // certificate name.
        await service.CallAsync("remove-config");
        // The name "nobody" matches no certificate, so the status must report an error.
        await service.CallAsync("send-config", new
        {
            profileLink = controller.StandIn.ProfileLink("corp-cert"), localComputerCertificateName = "nobody",
            authenticationCertificatePassword = "1234"
        });
        // The poll waits for errors to appear rather than for a status string.
        status = await service.StatusUntilAsync(s => s["errors"] != null);
        Assert.Equal("No certificate was found.", (string?)status["errors"]![0]);
        // Only the name is sent. Reaching Connected shows that the stored profile link and
        // certificate password are kept.
        await service.CallAsync("send-config", new { localComputerCertificateName = "frank" });
        Assert.Equal("Connected", (string?)(await service.StatusUntilAsync(s => (string?)s["status"] == "Connected"))["status"]);
    }

    [Fact]
    public async Task GetConfigGivesTheStoredConfigurationWithoutThePassword()
    {
        await using var service = new HeadlessService();
        await service.CallAsync("send-config", AliceConfig);

        var config = (await service.CallAsync("get-config"))!.AsObject();

        Assert.Equal("alice", (string?)config["username"]);
        Assert.Equal(controller.StandIn.ProfileLink("local"), (string?)config["profileLink"]);
        // The password appears nowhere in the returned JSON, not only under a password member.
        Assert.DoesNotContain("alice-password", config.ToJsonString());
    }

    [Fact]
    public async Task RemoveConfigForgetsTheConfigurationAndWaitsForANewOne()
    {
        await using var service = new HeadlessService();
        await service.CallAsync("send-config", AliceConfig);

        var response = (await service.CallAsync("remove-config"))!;

        Assert.True((bool)response["success"]!);
        // After removal get-config still answers, with profileLink null.
        Assert.Null((await service.CallAsync("get-config"))!["profileLink"]);
        var status = await service.StatusUntilAsync(s => (string?)s["status"] == "Waiting for configuration");
        Assert.Equal("Waiting for configuration", (string?)status["status"]);
    }

    [Fact]
    public async Task RequestReloadAppliesTheStoredConfigurationAgain()
    {
        await using var service = new HeadlessService();
        await service.CallAsync("send-config", AliceConfig);
        // Waiting for Connected first makes the reload start from a session that is already signed
        // in.
        await service.StatusUntilAsync(s => (string?)s["status"] == "Connected");

        var response = (await service.CallAsync("request-reload"))!;

        Assert.True((bool)response["success"]!);
        var status = await service.StatusUntilAsync(s => (string?)s["status"] == "Connected");
        Assert.Equal("Connected", (string?)status["status"]);
    }

    [Fact]
    public async Task LogoutEndsTheSessionAndTheServiceLogsInAgain()
    {
        await using var service = new HeadlessService();
        await service.CallAsync("send-config", AliceConfig);
        await service.StatusUntilAsync(s => (string?)s["status"] == "Connected");

        await service.CallAsync("logout");

        // The first poll waits for the session to leave Connected. The second shows the service
        // logs in again without a new send-config.
        Assert.NotEqual("Connected", (string?)(await service.StatusUntilAsync(s => (string?)s["status"] != "Connected"))["status"]);
        var status = await service.StatusUntilAsync(s => (string?)s["status"] == "Connected");
        Assert.Equal("Connected", (string?)status["status"]);
    }
}
