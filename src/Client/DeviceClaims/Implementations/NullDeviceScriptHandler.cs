/*
 * Stands in where device scripts are unsupported. No script is reported as present or needed,
 * saving completes at once, and running returns an empty string without awaiting the download
 * task.
 */
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.DeviceClaims.Implementations;

public class NullDeviceScriptHandler : IDeviceScriptHandler
{
    public Dictionary<string, string> CheckScripts(List<DeviceScriptChecksumContract> scriptChecksums, out Dictionary<string, string> scriptsAlreadyExist)
    {
        scriptsAlreadyExist = new Dictionary<string, string>();
        return new Dictionary<string, string>();
    }

    public Task SaveScriptsAsync(Task<List<DeviceScriptFileContract>?> downloadTask)
    {
        return Task.FromResult(true); // Does nothing
    }

    public Task<string?> RunDeviceScriptAsync(Task<string?> scriptDownloadTask, string args, int timeout, CancellationToken token)
    {
        return Task.FromResult<string?>("");
    }
}
