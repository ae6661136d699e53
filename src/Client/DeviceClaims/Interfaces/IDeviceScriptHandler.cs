using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.DeviceClaims.Interfaces;

/// <summary>
/// Keeps the controller's device scripts on the machine and runs them for on-demand claims.
/// </summary>
public interface IDeviceScriptHandler
{
    Dictionary<string, string> CheckScripts(List<DeviceScriptChecksumContract> scriptChecksums, out Dictionary<string, string> scriptsAlreadyExist);
    Task SaveScriptsAsync(Task<List<DeviceScriptFileContract>?> downloadTask);
    Task<string?> RunDeviceScriptAsync(Task<string?> scriptDownloadTask, string args, int timeout, CancellationToken cancellationToken);

    /// <summary>
    /// A handler that keeps no scripts has nothing to release.
    /// </summary>
    void CleanUp()
    {
    }
}
