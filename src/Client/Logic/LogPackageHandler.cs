using System.IO.Compression;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Debug;
using Shared.Utility.Json;

namespace Shared.Client.Logic;

/// <summary>
/// Packs the logs for support: the log files the system information provider names, what the
/// current session adds (OnSaveLogs), its app shortcuts and the settings that shape the client's
/// behaviour, zipped into one file in the temp folder.
/// </summary>
public class LogPackageHandler
{
    private readonly ISettingsManager _settingsManager;
    private readonly ISystemInformationProvider _systemInformationProvider;

    public LogPackageHandler(ISettingsManager settingsManager, ISystemInformationProvider systemInformationProvider)
    {
        _settingsManager = settingsManager;
        _systemInformationProvider = systemInformationProvider;
    }

    public event Func<string, AppShortcutStore>? OnSaveLogs;

    /// <summary>
    /// Returns the path of the zip; the caller deletes it when done.
    /// </summary>
    public Task<string> SaveLogsAsync()
    {
        return Task.Run(() =>
        {
            // The zip is named after its folder, so that packages made at the same time (two
            // gateways asking at once) do not meet.
            var folder = Directory.CreateTempSubdirectory($"client-logs-{DateTime.Now:yyyyMMdd-HHmmss}-").FullName;
            try
            {
                foreach (var (path, prefix) in _systemInformationProvider.GetLogPaths().Where(p => Directory.Exists(p.path)))
                {
                    foreach (var file in Directory.GetFiles(path, prefix + "*"))
                    {
                        File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), overwrite: true);
                    }
                }

                var shortcuts = OnSaveLogs?.Invoke(folder);
                File.WriteAllText(Path.Combine(folder, "shortcuts.json"), Serializer.ToJson(shortcuts?.Shortcuts, Serializer.IndentedJson));
                File.WriteAllText(Path.Combine(folder, "settings.json"), Serializer.ToJson(new
                {
                    _settingsManager.Profile,
                    _settingsManager.IsService,
                    _settingsManager.ProtectionProfileMode,
                    _settingsManager.AutoStart,
                    _settingsManager.AutoSaml,
                    _settingsManager.PinCaching,
                    _settingsManager.ProfilesControlledByAdminCollectives,
                    _settingsManager.TimeoutSettings
                }, Serializer.IndentedJson));

                var zipPath = folder + ".zip";
                ZipFile.CreateFromDirectory(folder, zipPath);
                Log.Info($"Logs saved to '{zipPath}'.");
                return zipPath;
            }
            finally
            {
                Directory.Delete(folder, recursive: true);
            }
        });
    }
}
