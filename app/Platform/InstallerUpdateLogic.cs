using System.ComponentModel;
using System.Diagnostics;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Resources;
using Shared.Debug;

namespace Client.Platform;

/// <summary>
/// This machine's client updates: the controller names the installer, a self-extracting shell
/// installer, which is downloaded into the given folder and started with /bin/sh when the user (or
/// a forced update) says so. The installer replaces the client; the client goes on until it does.
/// </summary>
public class InstallerUpdateLogic(ISettingsManager settingsManager, string downloadFolder)
    : VersionUpdateLogic(settingsManager, downloadFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)
{
    private string? _installer;

    protected override void OnDownloadComplete(string filePath)
    {
        _installer = filePath;
    }

    public override Task<(bool Success, ErrorMessage? ErrorMessage)> StartUpdatingAsync()
    {
        var installer = _installer;
        if (installer == null || !File.Exists(installer))
        {
            Log.Warn("No downloaded client update to install.");
            return Task.FromResult<(bool, ErrorMessage?)>((false, new ErrorMessage(DisplayMessages.ClientUpdateStartError)));
        }

        try
        {
            using var process = Process.Start(new ProcessStartInfo("/bin/sh", [installer]) { UseShellExecute = false });
            Log.Info($"Client update '{installer}' started as process {process?.Id}.");
            return Task.FromResult<(bool, ErrorMessage?)>((true, null));
        }
        catch (Win32Exception e)
        {
            Log.Error($"The client update '{installer}' could not be started. {e.Message}");
            return Task.FromResult<(bool, ErrorMessage?)>((false, new ErrorMessage(DisplayMessages.ClientUpdateStartError)));
        }
    }
}
