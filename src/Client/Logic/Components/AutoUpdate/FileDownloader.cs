/*
 * Downloads a single file over HTTP into a destination directory, then reports success or failure
 * to subscribers through two async events. Download checks that no download is running, builds the
 * target path from the URL's file name and starts DownloadFileAsync on a thread-pool task. The
 * instance keeps the last response's ETag, so a later download of an unchanged file needs only a
 * HEAD request and reports the file already on disk. Any file already at the target is kept as a
 * backup until the new copy succeeds, and is restored if the download fails. The _downloading flag
 * ties the two halves together: Download sets it and the async path clears it.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Shared.Debug;
using Shared.Utility.Version;
using Version = Shared.Utility.Version.ApplicationVersion;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public class FileDownloader
    {
        /// <summary>
        /// Static, so every instance sends through one client with one timeout, buffer limit and
        /// User-Agent.
        /// </summary>
        private static readonly HttpClient Client = new();
        private readonly TimeSpan _timeout = TimeSpan.FromMinutes(15);

        private readonly string _downloadDestinationPath;
        private bool _downloading;

        protected bool UsesTemporaryDirs;

        private EntityTagHeaderValue? _lastETag;

        public FileDownloader(string downloadDestinationPath)
        {
            _downloadDestinationPath = downloadDestinationPath;

            // The client is shared by every downloader, and its settings can change only before
            // its first request, so the first downloader sets them.
            if (Client.Timeout == _timeout)
            {
                return;
            }
            // Caps buffered response content at 450e6 bytes (450 million), converted to int.
            Client.MaxResponseContentBufferSize = 450e6.ToIntegralType<int, double>();
            Client.Timeout = _timeout;

            // Strips every non-ASCII run from the version string before it goes into the
            // User-Agent product token; no current version gives an empty version.
            var version = Version.Current() == null ? "" : Regex.Replace(Version.Current()?.Version!, @"[^\u0000-\u007F]+", string.Empty);
            var agentHeader = new ProductHeaderValue("EvsatixClient", version);
            Client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(agentHeader));
        }

        public event Func<string, bool, bool, Task>? OnDownloadCompletedAsync;

        public event Func<Exception, Task>? OnDownloadErroredAsync;

        public virtual void SetFolderPermission(string path)
        {
        }

        protected virtual void DownloadFile(string url, string filePath, bool forceUpdate)
        {
            // Fire-and-forget: Download returns at once, and errors surface only through
            // OnDownloadErroredAsync.
            Task.Run(() => DownloadFileAsync(url, filePath, forceUpdate));
        }

        protected virtual async Task DownloadFileAsync(string url, string filePath, bool forceUpdate)
        {
            if (filePath == null)
            {
                return;
            }

            string? previousFilePath = null;

            try
            {
                // Only set after a full earlier download, and reset by ClearCache, so the first
                // download always does a full GET.
                if (_lastETag != null)
                {
                    Log.Info($"We already have a file with ETag: {_lastETag}. Downloading file headers only to compare tags.");

                    using var headResponse = await Client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));

                    // A match reports the existing file with the cached flag set, so handlers run
                    // again without any file transfer.
                    if (_lastETag.Equals(headResponse.Headers.ETag))
                    {
                        Log.Info("File with same ETag already exists. Skip download but re-trigger update logic.");
                        _downloading = false;

                        await OnDownloadCompletedAsync.InvokeAsync(filePath, forceUpdate, true);
                        return;
                    }
                }

                // Accomodates cases in which a file was partially downloaded but no eTag exist (due to an error
                // during download). As opposed to using CreateNew below, we move the file to the backup name
                // and attempt a new download, which will replace the file at filePath.
                // We then reattempt the upgrade with successfully download file. The backup will be deleted once
                // the upgrade has been successfully triggered.
                if (File.Exists(filePath))
                {
                    Log.Info("Same update file exists. Backing it up in case the new download fails.");
                    previousFilePath = filePath + "_backup";
                    File.Delete(previousFilePath);
                    // Moving the old file clears filePath, which the CreateNew stream below needs:
                    // CreateNew throws if the file still exists.
                    File.Move(filePath, previousFilePath);
                }

                using (var response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"Download failed with status code '{(int)response.StatusCode} {response.StatusCode}'.");
                    }

                    await using var fileStream = new FileStream(filePath, FileMode.CreateNew);
                    // WithTimeout bounds the body copy to the same 15 minutes as the client
                    // timeout and throws if the copy takes longer.
                    await response.Content.CopyToAsync(fileStream).WithTimeout(_timeout);

                    // Stored only after the body is fully written, so a partial download never
                    // makes a later HEAD check skip the transfer.
                    _lastETag = response.Headers.ETag;
                }

                var size = new FileInfo(filePath).Length;
                await using (var fileStream = new FileStream(filePath, FileMode.Open))
                await using (var bufferedStream = new BufferedStream(fileStream))
                using (var sha256 = SHA256.Create())
                {
                    // The SHA-256 of the saved file is only logged, as lowercase hex, two
                    // characters per byte.
                    var hash = await sha256.ComputeHashAsync(bufferedStream);

                    var hashHex = new StringBuilder(2 * hash.Length);
                    foreach (var hashByte in hash)
                    {
                        hashHex.AppendFormat("{0:x2}", hashByte);
                    }

                    Log.Info($"Download completed, file is in '{filePath}'. filesize: {size} sha256: {hashHex}");
                }

                // Handlers run inside this try, so an exception they throw also lands in the catch
                // below, which deletes the file and raises the error event.
                await OnDownloadCompletedAsync.InvokeAsync(filePath, forceUpdate, false);

                // Installer has been successfully downloaded, so delete backup file
                if (previousFilePath != null)
                {
                    File.Delete(previousFilePath);
                }
            }
            catch (Exception exception)
            {
                _downloading = false;
                Log.Error($"Error during file download. {exception}");

                try
                {
                    // Deletes any partial file so the backup can be moved back into its place.
                    File.Delete(filePath);

                    if (previousFilePath != null)
                    {
                        // Restore previous download file
                        File.Move(previousFilePath, filePath);
                    }
                    else if (UsesTemporaryDirs)
                    {
                        // Delete temporary directory
                        Directory.Delete(_downloadDestinationPath, false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn("Failed to delete failed download in " + filePath + ". " + ex.Message);
                }

                // The error event runs only after cleanup, so handlers see the restored file
                // state.
                await OnDownloadErroredAsync.InvokeAsync(exception).ConfigureAwait(false);
            }

            _downloading = false;
        }

        public void Download(string url, bool forceUpdate)
        {
            // A second request while one is running is dropped, not stored; the caller must call
            // again later.
            if (_downloading)
            {
                Log.Warn("New url is queued while download in progress.");
                return;
            }

            var path = _downloadDestinationPath;

            // The parent of the destination directory is created when missing, and its permissions
            // set through the overridable hook.
            var folder = Directory.GetParent(path);
            if (folder == null)
            {
                Log.Error("Failed to get parent directory for download path: " + path);
                return;
            }

            if (!folder.Exists)
            {
                folder.Create();
                SetFolderPermission(folder.FullName);
            }

            var fileName = Path.GetFileName(new Uri(url).LocalPath);

            // A URL ending in "/" gives an empty name and no download starts.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                Log.Error("Download url doesn't contain a filename: '" + url + "'");
                return;
            }

            path = Path.Combine(path, fileName);

            Log.Info($"Starting package download to '{path}' from '{url}'.");
            // Set before the task starts, so a second call made before the task runs is still
            // rejected.
            _downloading = true;
            DownloadFile(url, path, forceUpdate);
        }

        public void ClearCache()
        {
            // Makes the next download a full GET.
            _lastETag = null;
        }
    }
}
