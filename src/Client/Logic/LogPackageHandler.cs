using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic;

public class LogPackageHandler
{
    public LogPackageHandler(ISettingsManager settingsManager, ISystemInformationProvider systemInformationProvider)
    {
    }

    public event Func<string, AppShortcutStore>? OnSaveLogs;

    public Task<string> SaveLogsAsync()
    {
        throw new NotImplementedException();
    }
}
