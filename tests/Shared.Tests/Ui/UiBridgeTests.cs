/*
 * Drives the client's UI JSON-RPC over a real websocket against listeners built through
 * ClientStart, each on a fresh free port with a fresh temporary data folder. UiClient sends
 * numbered calls. While it waits for the answer with its id, it keeps every other message as a
 * notification, so state pushed during a call can be read afterwards through Notification. The
 * tests check the state pushed after ready, preference setters and settings.json, the web
 * variant's stored-settings blob, refused calls, log saving, system information from the UI, when
 * RunUntilExit ends, and ping.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Client;
using Shared.Client.Logic.Factory;
using Shared.Client.Service;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Xunit;

namespace Shared.Tests.Ui;

/// <summary>
/// The UI jobs that need no controller, each through a real websocket on the client's UI listener
/// with the program's own classes as the start joins them.
/// </summary>
public class UiBridgeTests
{
    [Fact]
    public async Task ReadyPushesTheState()
    {
        // StartListener returns the data folder, the listener and the port. The using below
        // disposes the listener at the end.
        var (_, listener, port) = StartListener("full");
        using var _ = listener;
        using var ui = await UiClient.ConnectAsync(port);

        // The state push arrives before the answer to ready, so it is among the kept notifications
        // when Notification reads it.
        var answer = await ui.CallAsync("ready");
        var state = ui.Notification("sendCurrentState");

        Assert.Equal(JsonValueKind.Null, answer.GetProperty("result").ValueKind);
        Assert.Equal("Idle", state.GetProperty("connectionStatus").GetString());
        Assert.Equal("Full", state.GetProperty("settings").GetProperty("clientType").GetString());
        // A new client starts Idle with no pending actions.
        Assert.Equal(0, state.GetProperty("pendingActions").GetArrayLength());
    }

    /// <summary>
    /// A restart on the same data folder starts with the stored preferences.
    /// </summary>
    [Fact]
    public async Task PreferenceSettersAreStoredAndPushed()
    {
        var (data, listener, port) = StartListener("full");
        using var _ = listener;
        using var ui = await UiClient.ConnectAsync(port);

        // setLocale's nested result for the requested "de-AT" is "en".
        Assert.Equal("en", (await ui.CallAsync("setLocale", "de-AT")).GetProperty("result").GetProperty("result").GetString());
        // Each setter answers with success true inside its result object.
        foreach (var (method, value) in new[] { ("setAutoStart", true), ("setAutoSaml", true), ("setPinCaching", false) })
        {
            Assert.True((await ui.CallAsync(method, value)).GetProperty("result").GetProperty("success").GetBoolean());
        }
        await ui.CallAsync("setNoIntroMessage");

        // The latest pushed state already shows the new values.
        var settings = ui.Notification("sendCurrentState").GetProperty("settings");
        Assert.True(settings.GetProperty("autoStart").GetBoolean());
        Assert.True(settings.GetProperty("noIntroMessage").GetBoolean());
        // settings.json in the data folder holds the values under PascalCase names.
        var stored = JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "settings.json"))).RootElement;
        Assert.True(stored.GetProperty("AutoStart").GetBoolean());
        Assert.True(stored.GetProperty("AutoSaml").GetBoolean());
        Assert.False(stored.GetProperty("PinCaching").GetBoolean());
        Assert.True(stored.GetProperty("NoIntroMessage").GetBoolean());
        // A new factory over the same data folder reads NoIntroMessage back from settings.json.
        var restart = ClientOptions.Parse(["--port", $"{FreePort()}", "--data", data]);
        Assert.True(ClientStart.CreateLogicFactory(restart, ClientStart.CreateAppConfiguration(restart)).StatusProvider.AppSettings.NoIntroMessage);
    }

    /// <summary>
    /// The answer is the administrator's UserApprovalMode in settings.json.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task VerifyUserApprovalAnswersTheAdministratorsSetting(bool userApprovalMode)
    {
        var options = Options("full");
        // Only UserApprovalMode is written, and before the factory is created, so the factory
        // reads it at startup.
        File.WriteAllText(Path.Combine(options.DataDirectory, "settings.json"), $"{{\"UserApprovalMode\": {(userApprovalMode ? "true" : "false")}}}");
        var logicFactory = ClientStart.CreateLogicFactory(options, ClientStart.CreateAppConfiguration(options));
        using var listener = new TcpServiceListener(logicFactory.EmpowerLiveAppFactory, options.Port, false);
        listener.Start();
        using var ui = await UiClient.ConnectAsync(options.Port);

        // The value sits in result.result, next to success.
        var answer = (await ui.CallAsync("verifyUserApproval")).GetProperty("result");

        Assert.True(answer.GetProperty("success").GetBoolean());
        Assert.Equal(userApprovalMode, answer.GetProperty("result").GetBoolean());
    }

    /// <summary>
    /// A web client hands what it stores to its UI each time it changes; a new web client given
    /// that blob in ready has the credentials and the settings the first one stored.
    /// </summary>
    [Fact]
    public async Task AWebClientsStoredSettingsComeBackInReady()
    {
        string blob;
        var options = Options("web");
        var appConfig = ClientStart.CreateAppConfiguration(options);
        using (var listener = new TcpServiceListener(ClientStart.CreateLogicFactory(options, appConfig).EmpowerLiveAppFactory, options.Port, false))
        {
            listener.Start();
            using var ui = await UiClient.ConnectAsync(options.Port);
            await ui.CallAsync("setNoIntroMessage");
            // Credentials go straight into secure storage under profile p1. The blob taken below
            // must include them, since the second client finds them there.
            appConfig.SecureStorage.StoreCredentials(new Credentials("alice", new SecureBytes("alice-password"u8.ToArray())), "p1");
            await ui.CallAsync("setAutoSaml", true);
            await ui.CallAsync("verifyUserApproval");
            // The last sendStoredSettings pushed before the verifyUserApproval answer. Leaving the
            // block disposes the first listener.
            blob = ui.Notification("sendStoredSettings").GetProperty("secureStorageBlob").GetString()!;
        }

        // A second web client with its own empty data folder, so it can only learn the first
        // client's state from the blob.
        var next = Options("web");
        var nextConfig = ClientStart.CreateAppConfiguration(next);
        using var nextListener = new TcpServiceListener(ClientStart.CreateLogicFactory(next, nextConfig).EmpowerLiveAppFactory, next.Port, false);
        nextListener.Start();
        using var nextUi = await UiClient.ConnectAsync(next.Port);
        // ready with true and the blob restores the first client's settings and credentials.
        await nextUi.CallAsync("ready", true, blob);

        var settings = nextUi.Notification("sendCurrentState").GetProperty("settings");
        Assert.True(settings.GetProperty("autoSaml").GetBoolean());
        Assert.True(settings.GetProperty("noIntroMessage").GetBoolean());
        Assert.Equal("alice", nextConfig.SecureStorage.FetchCredentials("p1")?.Username);
    }

    [Fact]
    public async Task AnAnswerToAPromptThatIsNotPendingIsRefused()
    {
        var (_, listener, port) = StartListener("full");
        using var _ = listener;
        using var ui = await UiClient.ConnectAsync(port);

        // An action id with no pending prompt fails with an error text that names the id.
        var response = (await ui.CallAsync("activateUserAction", "no-such-action")).GetProperty("result");

        Assert.False(response.GetProperty("success").GetBoolean());
        Assert.Contains("no-such-action", response.GetProperty("error").GetString());
    }

    [Fact]
    public async Task AWebClientRefusesSetAutoStartWithMinus10()
    {
        var (data, listener, port) = StartListener("web");
        using var _ = listener;
        using var ui = await UiClient.ConnectAsync(port);

        // The web variant refuses setAutoStart with JSON-RPC error code -10 and the message "Not
        // allowed", not with a result object.
        var error = (await ui.CallAsync("setAutoStart", true)).GetProperty("error");

        Assert.Equal(-10, error.GetProperty("code").GetInt32());
        Assert.Equal("Not allowed", error.GetProperty("message").GetString());
        var path = Path.Combine(data, "settings.json");
        // Either no settings file was written, or it records AutoStart as false.
        Assert.True(!File.Exists(path) || !JsonDocument.Parse(File.ReadAllText(path)).RootElement.GetProperty("AutoStart").GetBoolean());
    }

    [Fact]
    public async Task SaveLogsAnswersTheZipOfTheLog()
    {
        var (_, listener, port) = StartListener("full");
        using var _ = listener;
        using var ui = await UiClient.ConnectAsync(port);

        // saveLogs answers with the path of a zip that contains application.log and settings.json.
        var path = (await ui.CallAsync("saveLogs")).GetProperty("result").GetString()!;

        using var zip = System.IO.Compression.ZipFile.OpenRead(path);
        Assert.Contains(zip.Entries, entry => entry.Name == "application.log");
        Assert.Contains(zip.Entries, entry => entry.Name == "settings.json");
    }

    /// <summary>
    /// A variant that installs no updates refuses the UI's go-ahead with the reason.
    /// </summary>
    [Fact]
    public async Task ClientUpdateIsRefusedWhereNoneCanBeInstalled()
    {
        var (_, listener, port) = StartListener("mobile");
        using var _ = listener;
        using var ui = await UiClient.ConnectAsync(port);

        // The mobile variant refuses with the ClientUpdateStartError resource text.
        var response = (await ui.CallAsync("respondClientUpdate")).GetProperty("result");

        Assert.False(response.GetProperty("success").GetBoolean());
        Assert.Equal(Shared.Client.Resources.DisplayMessages.ClientUpdateStartError, response.GetProperty("error").GetString());
    }

    /// <summary>
    /// The web client's system is the one the browser reports; the host is where OIDC returns.
    /// </summary>
    [Fact]
    public async Task AWebClientTakesTheUsersSystemFromTheUi()
    {
        var options = Options("web");
        var appConfig = ClientStart.CreateAppConfiguration(options);
        var logicFactory = ClientStart.CreateLogicFactory(options, appConfig);
        using var listener = new TcpServiceListener(logicFactory.EmpowerLiveAppFactory, options.Port, false);
        listener.Start();
        using var ui = await UiClient.ConnectAsync(options.Port);

        // The arguments are locale, OS name, device id, browser details and host.
        var answer = await ui.CallAsync("systemInformation", "en-US", "Ubuntu 22.04", "device-7",
            new { name = "Firefox", version = "128.0", deviceType = "desktop" }, "portal.example");

        Assert.True(answer.GetProperty("result").GetProperty("success").GetBoolean());
        var system = appConfig.SystemInformationProvider;
        // The locale comes back lowered as "en-us", "Ubuntu 22.04" gives the family linux, and
        // deviceType gives the type. The host ends up in BrowserHost.
        Assert.Equal(("en-us", "linux", "desktop", "device-7"),
            (system.GetLocale(), system.OsInformation.Family, system.OsInformation.Type, system.DeviceInfo.DeviceId));
        Assert.Equal("portal.example", logicFactory.StatusProvider.AppSettings.BrowserHost);
    }

    /// <summary>
    /// The client runs until the UI quits, or, since it quits when its UI is lost, until the UI
    /// goes away.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task QuitOrLosingTheUiEndsRunUntilExit(bool quit)
    {
        var options = Options("full");
        var logicFactory = ClientStart.CreateLogicFactory(options, ClientStart.CreateAppConfiguration(options));
        await using var app = ClientStart.CreateApp(options, logicFactory);
        // RunUntilExit starts before the UI connects. The 300 ms pause shows it keeps running
        // while a UI is connected.
        var run = app.RunUntilExit();
        using var ui = await UiClient.ConnectAsync(options.Port);
        await Task.Delay(300);
        Assert.False(run.IsCompleted);

        if (quit)
        {
            await ui.CallAsync("quit");
        }
        else
        {
            await ui.CloseAsync();
        }

        // Either path must end the run within ten seconds.
        await run.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task PingCountsAnyAnswerOfTheUi()
    {
        var (_, listener, port) = StartListener("full");
        using var _ = listener;
        // With no UI connected, the ping returns false.
        Assert.False(await listener.PingAsync(500));
        using var ui = await UiClient.ConnectAsync(port);
        await Task.Delay(300);

        // The listener sends a ping request, and any reply counts, even a JSON-RPC error for an
        // unknown method.
        var ping = listener.PingAsync(5000);
        var request = await ui.ReceiveAsync();
        // Replies with an error object under the request's own id.
        await ui.SendAsync($"{{\"jsonrpc\":\"2.0\",\"id\":{request.GetProperty("id")},\"error\":{{\"code\":-32601,\"message\":\"unknown\"}}}}");

        Assert.Equal("ping", request.GetProperty("method").GetString());
        Assert.True(await ping);
    }

    private static ClientOptions Options(string variant)
    {
        // Each call gets a new free port and a new temporary data folder, so no two tests share
        // state.
        return ClientOptions.Parse(["--port", $"{FreePort()}", "--variant", variant,
            "--data", Directory.CreateTempSubdirectory().FullName]);
    }

    /// <summary>
    /// Builds the app configuration and logic factory as the start does, then starts the UI
    /// listener. The caller must dispose the listener.
    /// </summary>
    private static (string Data, TcpServiceListener Listener, int Port) StartListener(string variant)
    {
        var options = Options(variant);
        var logicFactory = ClientStart.CreateLogicFactory(options, ClientStart.CreateAppConfiguration(options));
        var listener = new TcpServiceListener(logicFactory.EmpowerLiveAppFactory, options.Port, false);
        listener.Start();
        return (options.DataDirectory, listener, options.Port);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// A UI speaking JSON-RPC in raw websocket text messages; it keeps the notifications it gets.
    /// </summary>
    private sealed class UiClient : IDisposable
    {
        private readonly ClientWebSocket _socket = new();
        private readonly List<JsonElement> _notifications = new();
        /// <summary>
        /// Raised once per call, so each answer can be matched to its request.
        /// </summary>
        private int _id;

        /// <summary>
        /// The listener may not be accepting yet, so this retries 100 ms apart. A failed
        /// ClientWebSocket cannot connect again, so each retry makes a new one. After 51 failed
        /// attempts the last exception propagates.
        /// </summary>
        public static async Task<UiClient> ConnectAsync(int port)
        {
            var ui = new UiClient();
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    await ui._socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
                    return ui;
                }
                catch (WebSocketException) when (attempt < 50)
                {
                    ui._socket.Dispose();
                    ui = new UiClient();
                    await Task.Delay(100);
                }
            }
        }

        public async Task<JsonElement> CallAsync(string method, params object[] args)
        {
            var id = ++_id;
            // @params escapes the keyword so the JSON name is params, and the arguments go as a
            // positional array.
            await SendAsync(JsonSerializer.Serialize(new { jsonrpc = "2.0", id, method, @params = args }));
            while (true)
            {
                var message = await ReceiveAsync();
                // Only a message with this call's id ends the wait. Everything else is kept in
                // arrival order.
                if (message.TryGetProperty("id", out var answerId) && answerId.GetInt32() == id)
                {
                    return message;
                }
                _notifications.Add(message);
            }
        }

        /// <summary>
        /// The parameters of the last notification of that name received so far.
        /// </summary>
        public JsonElement Notification(string method)
        {
            // Throws if no notification of that name has arrived yet.
            return _notifications.Last(n => n.GetProperty("method").GetString() == method).GetProperty("params");
        }

        public Task SendAsync(string text)
        {
            return _socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        public async Task<JsonElement> ReceiveAsync()
        {
            // Reads 64 KiB chunks until EndOfMessage, so a fragmented message is parsed whole.
            // Each read waits at most ten seconds.
            var buffer = new byte[1 << 16];
            var text = new StringBuilder();
            WebSocketReceiveResult result;
            do
            {
                result = await _socket.ReceiveAsync(buffer, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10));
                text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            } while (!result.EndOfMessage);
            return JsonDocument.Parse(text.ToString()).RootElement;
        }

        public Task CloseAsync()
        {
            return _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }

        public void Dispose()
        {
            _socket.Dispose();
        }
    }
}
