using Client.Platform;
using ControllerStandIn;
using Shared.Client.Logic.Components.AutoUpdate.Types;
using Shared.Client.Resources;
using Shared.Tests.Controller;
using Xunit;

namespace Shared.Tests.Update;

public class ClientUpdateTests
{
    /// <summary>
    /// The update the controller names in the authorization is downloaded by the update logic the
    /// start builds, and the user's go-ahead starts its installer; before the download there is
    /// nothing to start. A url naming no file downloads nothing and does not hold up the next.
    /// </summary>
    [Fact]
    public async Task TheNamedUpdateIsDownloadedAndItsInstallerStarted()
    {
        // Port 0 lets the operating system pick a free port.
        var standIn = await StandIn.StartAsync(["--data", Directory.CreateTempSubdirectory().FullName, "--port", "0"]);
        await using var _ = standIn.App;
        var updates = Directory.CreateDirectory(Path.Combine(standIn.DataDirectory, "client-update")).FullName;
        // The script writes its marker at its own path plus ".done", so running the downloaded
        // copy puts the marker in the update folder checked below.
        await File.WriteAllTextAsync(Path.Combine(updates, "client-2.0.sh"), "echo installed > \"$0.done\"\n");
        var client = new ControllerClient(standIn);
        await client.LoginAsync(standIn, "alice", "alice-password");
        var folder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "update");
        var update = new InstallerUpdateLogic(client.AppConfig.SettingsManager, folder);
        var done = new TaskCompletionSource<UpdateClientResult>();
        // Downloading progress reports are skipped, and TrySetResult keeps only the first later
        // state, so the wait resolves once per run.
        update.UpdateStateChangedAsync += result =>
        {
            if (result.State != UpdateClientState.Downloading)
            {
                done.TrySetResult(result);
            }
            return Task.CompletedTask;
        };

        Assert.Equal((false, DisplayMessages.ClientUpdateStartError), await StartAsync(update.StartUpdatingAsync));
        // Resolving "." against the url drops the file segment, so ".../x/client-2.0.sh" becomes
        // ".../x/", a url naming no file.
        Assert.True(await update.TriggerVersionUpdateAsync(new Uri(new Uri(client.Tokens.AuthorizationData.ClientUpdateUrl!), ".").ToString(), false));
        Assert.True(await update.TriggerVersionUpdateAsync(client.Tokens.AuthorizationData.ClientUpdateUrl!, false));
        var downloaded = await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(UpdateClientState.Complete, downloaded.State);
        Assert.True(update.HasPendingVersionUpdate());
        Assert.Equal((true, null), await StartAsync(downloaded.StartUpdateActionAsync!));
        var marker = Path.Combine(folder, "client-2.0.sh.done");
        // The installer may finish after the start action returns, so this polls up to 50 × 100
        // ms, about five seconds.
        for (var i = 0; i < 50 && !File.Exists(marker); i++)
        {
            await Task.Delay(100);
        }
        Assert.True(File.Exists(marker));
    }

    /// <summary>
    /// Reduces the error to its message text so results compare as plain tuples.
    /// </summary>
    private static async Task<(bool, string?)> StartAsync(Func<Task<(bool Success, Shared.Client.Logic.Components.Ui.Types.ErrorMessage? ErrorMessage)>> start)
    {
        var (success, error) = await start();
        return (success, error?.Message);
    }
}
