/*
 * Checks, stores and runs device scripts kept under the configured scripts directory. CheckScripts
 * splits the server's checksum list into scripts already present with a matching SHA-256 and
 * scripts still to download. SaveScriptsAsync writes downloaded files and verifies them, and
 * RunDeviceScriptAsync executes one file, choosing process settings by its extension. Verified
 * files stay open read-only with FileShare.Read in _lockedFiles so they cannot be rewritten before
 * execution, and CleanUp releases those handles. Both CheckScripts and SaveScriptsAsync skip file
 * names that resolve outside the scripts directory.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Debug;
using Shared.Utility;
using IOException = System.IO.IOException;
using SystemException = System.SystemException;

namespace Shared.Client.DeviceClaims.Implementations;

public class DeviceScriptHandler : IDeviceScriptHandler
{
    private readonly ISettingsManager _settingsManager;
    /// <summary>
    /// Keyed by Extension. RunDeviceScriptAsync looks up the lowercased Path.GetExtension value, so
    /// keys match only when written in lowercase with the leading dot, e.g. '.sh'. A duplicate
    /// extension makes Add throw ArgumentException.
    /// </summary>
    private readonly Dictionary<string, ScriptExtensionHandler> _extensionHandlers;

    public DeviceScriptHandler(ISettingsManager settingsManager, List<ScriptExtensionHandler>? extensionHandlers = null)
    {
        _settingsManager = settingsManager;
        _extensionHandlers = new Dictionary<string, ScriptExtensionHandler>();

        List<ScriptExtensionHandler>? defaultExtensionHandlers = extensionHandlers ?? new List<ScriptExtensionHandler>();

        foreach (ScriptExtensionHandler handler in defaultExtensionHandlers)
        {
            _extensionHandlers.Add(handler.Extension, handler);
        }
    }

    /// <summary>
    /// Returns the scripts to download, by name with their target path, while the out dictionary
    /// holds scripts whose local copy already matches. A repeated script name makes Dictionary.Add
    /// throw.
    /// </summary>
    public Dictionary<string, string> CheckScripts(List<DeviceScriptChecksumContract> scriptChecksums, out Dictionary<string, string> scriptsAlreadyExist)
    {
        Dictionary<string, string> scriptsToDownload = new ();
        scriptsAlreadyExist = new Dictionary<string, string>();

        foreach (DeviceScriptChecksumContract? scriptChecksum in scriptChecksums)
        {

            if (!TryGetScriptPath(scriptChecksum.Filename, out string fullFilePath))
            {
                Log.Warn($"Device script file name '{scriptChecksum.Filename}' points outside the scripts directory. Skipping it.");
                continue;
            }
            if (File.Exists(fullFilePath))
            {
                FileStream fileStream = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                // On a match the handle is kept open, so the verified file stays locked against
                // writers until CleanUp.
                _lockedFiles.Add(fileStream);
                if (CalculateHashAndCompare(fileStream, scriptChecksum.ChecksumSha256))
                {
                    scriptsAlreadyExist.Add(scriptChecksum.Name, fullFilePath);
                    continue;
                }
                Log.Warn($"Checksum of local file '{scriptChecksum.Filename}' is invalid - trigger re-download");
                _lockedFiles.Remove(fileStream);
                fileStream.Close();
            }
            scriptsToDownload.Add(scriptChecksum.Name, fullFilePath);
        }
        return scriptsToDownload;
    }

    private bool TryGetScriptPath(string filename, out string filePath)
    {
        string scriptsPath = _settingsManager.ScriptsPath;
        // An empty ScriptsPath means the current directory, which matches how Path.Combine treats
        // an empty first part.
        string basePath = Path.GetFullPath(string.IsNullOrEmpty(scriptsPath) ? "." : scriptsPath);
        filePath = Path.Combine(scriptsPath, filename);
        string relative = Path.GetRelativePath(basePath, Path.GetFullPath(filePath));
        // Accepts only paths strictly inside the base. With base '/opt/s', 'a/b.sh' gives 'a/b.sh'
        // and passes, while '../x.sh' gives '../x.sh' and fails. An absolute name such as '/etc/x'
        // replaces the base in Path.Combine and fails too, and a rooted result means another
        // drive.
        return relative != "." && relative != ".."
            && !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal)
            && !Path.IsPathRooted(relative);
    }

    private static bool CalculateHashAndCompare(FileStream fileStream, string scriptChecksum)
    {
        using (SHA256 sha256 = SHA256.Create())
        {
            // Turns the hex checksum into bytes two characters at a time, e.g. '0aFF' gives 0x0A,
            // 0xFF. Case does not matter, and an odd length makes Substring throw.
            byte[] bytes = Enumerable.Range(0, scriptChecksum.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(scriptChecksum.Substring(x, 2), 16))
                .ToArray();
            return sha256.ComputeHash(fileStream).SequenceEqual(bytes);
        }
    }

    public Task SaveScriptsAsync(Task<List<DeviceScriptFileContract>?> downloadTask)
    {
        return Task.Run(async () =>
        {
            try
            {
                List<DeviceScriptFileContract>? deviceScripts = await downloadTask.ConfigureAwait(false);

                foreach (DeviceScriptFileContract deviceScript in deviceScripts ?? new List<DeviceScriptFileContract>())
                {
                    if (!TryGetScriptPath(deviceScript.Filename, out string filePath))
                    {
                        Log.Warn($"Device script '{deviceScript.Name}' has a file name outside the scripts directory. Skipping it.");
                        continue;
                    }
                    Log.Info($"Saving device script '{deviceScript.Name}' to '{filePath}'.");

                    Filesystem.CreateDirectory(_settingsManager.ScriptsPath);
                    await File.WriteAllBytesAsync(filePath, deviceScript.File);
                    SetFilePermissions(filePath);

                    // Lock file to it can't be changed while we hold the handle
                    FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    _lockedFiles.Add(fileStream);

                    // Read
                    if (fileStream.Length == deviceScript.File.Length)
                    {
                        // The read-back compares the locked file with the downloaded bytes, so a
                        // change made between writing and locking is caught.
                        byte[] readFile = new byte[fileStream.Length];
                        await fileStream.ReadExactlyAsync(readFile, 0, (int)fileStream.Length);
                        if (readFile.SequenceEqual(deviceScript.File))
                        {
                            continue;
                        }
                    }

                    // This script is tampered now, cleanup and skip it!
                    Log.Warn("Device script '" + deviceScript.Name + "' is tampered before execution. Skipping it.");
                    // A tampered file is unlocked, dropped from the list and deleted, so it is not
                    // left for execution.
                    fileStream.Dispose();
                    _lockedFiles.Remove(fileStream);
                    File.Delete(filePath);
                }
            }
            catch (IOException e)
            {
                Log.Warn("Error during saving scripts. " + e.Message);
                // Both handlers log and rethrow, so the returned task faults. IOException is
                // caught first because it derives from SystemException.
                throw;
            }
            catch (SystemException e)
            {
                Log.Warn("Error during saving scripts. " + e.Message);
                throw;
            }
        });
    }

    /// <summary>
    /// Hook called by SaveScriptsAsync right after each file is written and before it is reopened
    /// for locking.
    /// </summary>
    protected virtual void SetFilePermissions(string filePath)
    {
        // Only makes sense on *NIX, does nothing on Windows
    }

    public Task<string> RunDeviceScriptAsync(Task<string?> scriptDownloadTask, string args, int timeout, CancellationToken cancellationToken)
    {
        // StartNew with an async lambda yields a nested task, which Unwrap flattens. LongRunning
        // covers only the part before the first await, and a token cancelled before the start
        // cancels the task.
        return Task.Factory.StartNew(async () =>
        {
            try
            {
                string? filePath = await scriptDownloadTask.ConfigureAwait(false);
                if (!File.Exists(filePath))
                {
                    Log.Warn($"Script file '{filePath}' doesn't exist.");
                    // A missing file, including a null path, yields null rather than a fault.
                    // Other exceptions below are logged and also yield null.
                    return null;
                }

                string fileExtension = Path.GetExtension(filePath).ToLowerInvariant();
                ProcessStartInfo? startInfo = null;
                if (_extensionHandlers.TryGetValue(fileExtension, out ScriptExtensionHandler? extensionHandler))
                {
                    // Without a handler for the extension, startInfo stays null and the path is
                    // passed to ProcessExecution as it is.
                    startInfo = extensionHandler.CreateProcessInfo(filePath, args);
                }

                return ProcessExecution.RunProcessAndGetOutput(filePath, args, startInfo, timeout);
            }
            catch (Exception e)
            {
                Log.Error($"Unexpected error while running device script. {e}");
            }

            return null;
        }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
    }

    public void CleanUp()
    {
        foreach (FileStream fileStream in _lockedFiles)
        {
            fileStream.Dispose();
        }
        _lockedFiles.Clear();
    }

    private readonly List<FileStream> _lockedFiles = new ();
}
