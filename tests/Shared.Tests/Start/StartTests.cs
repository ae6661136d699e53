using System.Net;
using System.Net.Sockets;
using Client;
using Xunit;

namespace Shared.Tests.Start;

public class StartTests
{
    /// <summary>
    /// The listener opens only after the business logic started, and RunUntilExit returns at once
    /// when no logic runs, so an accepted connection with the run still going shows both.
    /// </summary>
    [Theory]
    [InlineData("full")]
    [InlineData("lite")]
    [InlineData("web")]
    [InlineData("mobile")]
    public async Task EachVariantRunsItsLogicAndAcceptsTheUiUntilStopped(string variant)
    {
        var port = FreePort();
        var options = ClientOptions.Parse(["--port", $"{port}", "--variant", variant,
            "--data", Directory.CreateTempSubdirectory().FullName]);
        var appConfig = ClientStart.CreateAppConfiguration(options);
        var logicFactory = ClientStart.CreateLogicFactory(options, appConfig);
        var app = ClientStart.CreateApp(options, logicFactory);
        using var stop = new CancellationTokenSource();

        var run = ClientStart.RunAsync(app, logicFactory, stop.Token);
        using var ui = await ConnectAsync(port);
        await Task.Delay(500);

        Assert.True(ui.Connected);
        Assert.False(run.IsCompleted);
        stop.Cancel();
        await run.WaitAsync(TimeSpan.FromSeconds(10));
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static async Task<TcpClient> ConnectAsync(int port)
    {
        for (var attempt = 0; ; attempt++)
        {
            var client = new TcpClient();
            try
            {
                await client.ConnectAsync(IPAddress.Loopback, port);
                return client;
            }
            catch (SocketException) when (attempt < 50)
            {
                client.Dispose();
                await Task.Delay(100);
            }
        }
    }
}
