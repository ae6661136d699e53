/*
 * Connects a FileDownloader to update-state reporting and leaves platform steps to subclasses. The
 * constructor subscribes to the downloader's completion and error events, so every later download
 * reports back here. TriggerVersionUpdateAsync announces Downloading and starts the download,
 * returning before it finishes. When the download completes, the file is verified and handed to
 * the OnDownloadComplete hook, and the pending-update setting is set. With forceUpdate the
 * subclass's StartUpdatingAsync runs at once; otherwise subscribers get a Complete result holding
 * that method to call later. A failure at any step reports the Error state.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public abstract class VersionUpdateLogic : IVersionUpdateLogic
    {
        protected readonly ISettingsManager SettingsManager;
        private readonly FileDownloader _fileDownloader;
        protected readonly string InstallerDownloadTempPath;

        protected VersionUpdateLogic(ISettingsManager settingsManager, string installerDownloadTempPath) 
            : this(settingsManager, installerDownloadTempPath, new FileDownloader(installerDownloadTempPath))
        {
        }

        protected VersionUpdateLogic(ISettingsManager settingsManager, string installerDownloadTempPath, FileDownloader fileDownloader)
        {
            InstallerDownloadTempPath = installerDownloadTempPath;

            SettingsManager = settingsManager;
            _fileDownloader = fileDownloader;
            _fileDownloader.OnDownloadCompletedAsync += HandleOnDownloadCompletedAsync;
            _fileDownloader.OnDownloadErroredAsync += HandleOnDownloadErrorAsync;
        }

        public async Task<bool> TriggerVersionUpdateAsync(string url, bool forceUpdate)
        {
            OnTriggerUpdate(url);
            // Downloading is announced before the download is started, so subscribers see it
            // first.
            await UpdateStateChangedAsync.InvokeAsync(new UpdateClientResult(UpdateClientState.Downloading)).ConfigureAwait(false);

            // Download can return without starting (busy, or no file name in the URL), yet true is
            // still returned.
            _fileDownloader.Download(url, forceUpdate);
            return true;
        }

        /// <summary>
        /// Runs inside the downloader's try block, so an exception that escapes here makes the
        /// downloader delete the file and raise its error event.
        /// </summary>
        private async Task HandleOnDownloadCompletedAsync(string filePath, bool forceUpdate, bool cachedFile)
        {
            // A cached result rebuilds the path from the temp directory and file name, e.g.
            // ".../tmp/setup.exe" stays ".../tmp/setup.exe" when the downloader writes to the same
            // directory.
            filePath = cachedFile ? Path.Combine(InstallerDownloadTempPath, Path.GetFileName(filePath)) : filePath;

            if (!VerifyInstaller(filePath))
            {
                Log.Warn("Installer was downloaded but not verified");
                try
                {
                    // A missing directory is ignored; other delete errors escape to the
                    // downloader.
                    File.Delete(filePath);
                }
                catch (DirectoryNotFoundException)
                {
                }
                await UpdateStateChangedAsync.InvokeAsync(new UpdateClientResult(UpdateClientState.Error)).ConfigureAwait(false);
                return;
            }

            Log.Info("Package download finished to '" + filePath + "'");

            try
            {
                OnDownloadComplete(filePath);
            }
            catch (Exception e)
            {
                Log.Error($"Handling the downloaded installer failed. {e.Message}");
                await UpdateStateChangedAsync.InvokeAsync(new UpdateClientResult(UpdateClientState.Error)).ConfigureAwait(false);
                return;
            }

            // Set only after verification and the hook both succeed, so HasPendingVersionUpdate
            // never refers to a rejected file.
            SettingsManager.HasPendingVersionUpdate = true;

            if (forceUpdate)
            {
                var (success, error) = await StartUpdatingAsync();
                if (!success)
                {
                    Log.Error(error?.Message ?? "Automatic software upgrade failed.");
                    await UpdateStateChangedAsync.InvokeAsync(new UpdateClientResult(UpdateClientState.Error)).ConfigureAwait(false);
                }
            }
            else
            {
                // Subscribers get StartUpdatingAsync as the action to run later, with no update
                // link.
                await UpdateStateChangedAsync.InvokeAsync(new UpdateClientResult(StartUpdatingAsync, null)).ConfigureAwait(false);
            }
        }

        protected virtual bool OnTriggerUpdate(string url)
        {
            return true;
        }

        protected virtual void OnDownloadComplete(string filePath)
        {
        }

        protected virtual bool VerifyInstaller(string filePath)
        {
            return true;
        }

        private async Task HandleOnDownloadErrorAsync(Exception exception)
        {
            // The exception itself is not passed on; subscribers only learn the Error state.
            await UpdateStateChangedAsync.InvokeAsync(new UpdateClientResult(UpdateClientState.Error)).ConfigureAwait(false);
        }

        public bool HasPendingVersionUpdate()
        {
            return SettingsManager.HasPendingVersionUpdate;
        }

        public event Func<UpdateClientResult, Task>? UpdateStateChangedAsync;

        public abstract Task<(bool Success, ErrorMessage? ErrorMessage)> StartUpdatingAsync();
    }
}
