/*
 * Filesystem helpers that check for reparse points (symbolic links and junctions) first, so that
 * creating, copying into or emptying a directory does not act on a linked location. The class also
 * copies a file with a size check, picks the highest version-named directory, and creates temp
 * directories and zip archives of log files under the system temp path. Most failures are logged
 * through Debug.Log and reported through a return value rather than thrown.
 */
using System.Collections.Concurrent;
using System.IO.Compression;

namespace Shared.Utility;

public static class Filesystem
{
    public static bool IsLink(string path, bool checkParent = false)
    {
        // This is a best effort, depending on your definition of link it may vary.
        // we're catching FileNotFoundException, DirNotFoundException and PathTooLongException
        // if you use .Net Standard 2.1
        var isLink = false;
        try
        {
            // With checkParent, only the immediate parent directory is also checked, because the
            // recursive call leaves checkParent false. File- and directory-not-found errors derive
            // from IOException and yield false.
            isLink = (File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
            if (!isLink & checkParent)
            {
                isLink = IsLink(new FileInfo(path).Directory.FullName);
            }
        }
        catch (IOException){}
        return isLink;
    }

    public static void RemoveLinkMaybe(string path)
    {
        // Tries a file delete and then a non-recursive directory delete, ignoring both failures; a
        // non-recursive delete never removes a directory's contents.
        try
        {
            File.Delete(path);
        }
        catch{}
        try
        {
            Directory.Delete(path);
        }
        catch{}
    }

    public static void CreateDirectory(string path)
    {
        // Order matters: a link at the path is removed first and then a plain file of the same
        // name, so that CreateDirectory gets a free path. The final check throws if a link still
        // sits there.
        if (IsLink(path))
        {
            RemoveLinkMaybe(path);
        }
        if (File.Exists(path))
            File.Delete(path);
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);
        if (IsLink(path))
            throw new IOException("Error creating dir: destination exists and is a junction");
    }

    /// <summary>
    /// Copies the contents of sourceDir to targetDir
    /// recursively.
    /// </summary>
    /// <param name="sourceDir">The dir to search for files</param>
    /// <param name="targetDir">The dir to copy files to</param>
    public static void CopyFiles(string sourceDir, string targetDir)
    {
        // A linked target skips the whole copy with only a log entry.
        if (IsLink(targetDir))
        {
            Debug.Log.Dump("Error creating dir: destination exists and is a junction");
            return;
        }
        try
        {
            Directory.CreateDirectory(targetDir);
        }
        catch (Exception ex)
        {
            Debug.Log.Dump($"Error creating dir '{ex.Message}'");
            return;
        }
        // Only top-level files are copied here and existing target files are overwritten; each
        // per-file error is logged and skipped, so one failure does not stop the rest.
        foreach (var file in Directory.GetFiles(sourceDir))
        {
            try
            {
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);
            }
            catch (Exception ex)
            {
                Debug.Log.Dump($"Error copying file '{ex.Message}'");
            }
        }

        // Recurses into each subdirectory, mirroring it under the same name in the target.
        foreach (var subDir in Directory.GetDirectories(sourceDir))
        {
            var dirName = Path.GetFileName(subDir);
            if (!String.IsNullOrEmpty(dirName))
                CopyFiles(subDir, Path.Combine(targetDir, dirName));
        }
    }

    public static bool CopyAndVerifySize(string path, string newPath, long expectedSize)
    {
        // Rejects a link at the destination or at its parent directory. File.Copy is called
        // without overwrite, so an existing destination makes the method return false.
        if (IsLink(newPath, true))
        {
            Debug.Log.Warn("Copy failure. Reason: destination dir/file is a junction");
            return false;
        }
        try
        {
            File.Copy(path, newPath);
        }
        catch (Exception e)
        {
            Debug.Log.Warn($"Copy failure. Reason: '{e.Message}.'");
            return false;
        }

        try
        {
            // Success means the copy's length equals expectedSize; e.g. an expected 1024 against
            // 1000 copied logs a warning and returns false.
            var actualSize = new FileInfo(newPath).Length;
            var copySuccess = actualSize == expectedSize;
            if (actualSize != expectedSize)
                Debug.Log.Warn($"Invalid file size of copied installer. Was '{expectedSize}' but got '{actualSize}'");
            return copySuccess;
        }
        catch (Exception e)
        {
            Debug.Log.Warn($"File info failure. Reason: '{e.Message}.'");
            return false;
        }
    }

    public static void RemoveFileIfExists(string path)
    {
        // A missing file and a failed delete are both only logged at debug level and never thrown.
        if (!File.Exists(path))
        {
            Debug.Log.Debug($"Could not locate file in '{path}'.");
            return;
        }

        try
        {
            File.Delete(path);
        }
        catch (Exception e)
        {
            Debug.Log.Debug($"Could not remove file '{path}'. Reason: '{e.Message}'.");
        }
    }

    public static bool RemoveFilesInFolder(string folderName)
    {
        try
        {
            // This public wrapper does not log per-file errors; exceptions from building the
            // DirectoryInfo or walking the tree are caught and reported as false.
            return RemoveFilesInFolder(new DirectoryInfo(folderName));
        }
        catch (Exception e1)
        {
            Debug.Log.Debug($"Could not remove target directory '{folderName}' with reason: '{e1.Message}'");
        }

        return false;
    }

    public static bool RemoveFolder(string folderName, bool logFileErrors = false)
    {
        var dirInfo = new DirectoryInfo(folderName);
        // Empties the tree first and then deletes it recursively; the result is false if either
        // step fails, including when the folder does not exist.
        var result = RemoveFilesInFolder(dirInfo, logFileErrors);
        try
        {
            dirInfo.Delete(true);
        }
        catch (Exception e1)
        {
            result = false;
            if (logFileErrors)
                Debug.Log.Debug($"Could not remove target directory '{dirInfo.Name}' with reason: '{e1.Message}'");
        }

        return result;
    }

    static bool RemoveFilesInFolder(DirectoryInfo dirInfo, bool logFileErrors = false)
    {
        // A missing directory gives false; a linked directory gives true without touching
        // anything, so content behind a link is never deleted.
        if (!dirInfo.Exists)
            return false;

        if (IsLink(dirInfo.FullName))
            return true;

        var result = true;
        var files = dirInfo.GetFiles();
        foreach (var file in files)
        {
            try
            {
                file.Delete();
            }
            catch (Exception e)
            {
                result = false;
                if (logFileErrors)
                    Debug.Log.Debug($"Could not remove file {file.Name} with reason {e.Message}");
            }
        }

        var dirs = dirInfo.GetDirectories();
        foreach (var dir in dirs)
        {
            // The recursive call comes before && result so that it still runs after an earlier
            // failure. The subdirectory entry is then removed with a non-recursive delete, which
            // fails if anything remains in it.
            result = RemoveFilesInFolder(dir) && result;
            try
            {
                dir.Delete();
            }
            catch (Exception e)
            {
                result = false;
                if (logFileErrors)
                    Debug.Log.Debug($"Could not remove directory {dir.Name} with reason {e.Message}");
            }
        }

        return result;
    }

    public static DirectoryInfo GetMaxVersionInDirs(IEnumerable<DirectoryInfo> directories)
    {
        System.Version maxVersion = null;
        DirectoryInfo maxDirectory = null;
        foreach (var dir in directories)
        {
            // Names that do not parse as System.Version are ignored. Any parsed version compares
            // greater than the initial null, so the first parsable name seeds the maximum; e.g.
            // 1.2, 1.10 and beta give 1.10. The result is null if no name parses.
            if (System.Version.TryParse(dir.Name, out var v) && v > maxVersion)
            {
                maxVersion = v;
                maxDirectory = dir;
            }
        }

        return maxDirectory;
    }

    public static string CreateTempDirectory()
    {
        // Path.GetTempPath ends with a separator, so the prefix plus a new GUID forms a unique
        // subdirectory name.
        return Directory.CreateDirectory(Path.GetTempPath() + "evsatix_" + Guid.NewGuid()).FullName;
    }

    public static string CreateTempZipFromPaths(IEnumerable<(string path, string label)> paths)
    {
        // The archive is written in the temp directory under a fresh GUID name and is closed
        // before its path is returned.
        var zipPath = Path.GetTempPath() + "evsatix_logs_" + Guid.NewGuid() + ".zip";
        using var zipStream = new FileStream(zipPath, FileMode.Create);
        using var archive = new ZipArchive(zipStream, ZipArchiveMode.Create);
        foreach (var (path, label) in paths)
        {
            try
            {
                // A directory contributes only its top-level files, and a missing path is logged
                // and skipped; every entry is stored as label/filename.
                if (Directory.Exists(path))
                {
                    AddDirectoryToZip(archive, path, label);
                }
                else if (File.Exists(path))
                {
                    AddFileToZip(archive, path, label);
                }
                else
                {
                    Debug.Log.Info($"{path} does not exist and will not be included in log archive");
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Debug.Log.Error($"Failed to zip: {path}. {ex.Message}");
            }
        }
        return zipPath;
    }

    private static void AddDirectoryToZip(ZipArchive archive, string directory, string label)
    {
        foreach (var file in Directory.GetFiles(directory))
        {
            AddFileToZip(archive, file, label);
        }
    }

    private static void AddFileToZip(ZipArchive archive, string file, string label)
    {
        try
        {
            var fileName = Path.GetFileName(file);
            var zipEntry = archive.CreateEntry($"{label}/{fileName}");
            zipEntry.LastWriteTime = File.GetLastWriteTime(file);
            // The upper 16 bits of ExternalAttributes hold Unix permission bits; octal 664 gives
            // read-write to owner and group and read-only to others.
            zipEntry.ExternalAttributes |= Convert.ToInt32("664", 8) << 16;
            // FileShare.ReadWrite lets the file be read even while another process still has it
            // open for writing, such as a live log.
            using var originalFileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var zipEntryStream = zipEntry.Open();
            originalFileStream.CopyTo(zipEntryStream);
        }
        catch (Exception ex)
        {
            // A failure on one file is logged and the archive continues with the next file.
            Debug.Log.Warn($"Failed to add '{file}' to log archive: {ex.Message}");
        }
    }
}
