/*
 * Answers device-claim queries about files and processes on the local machine. Every file method
 * first expands the given path through ResolvePath, so '~/' and %VAR% tokens work in all of them.
 * Service and registry queries return false, null or empty here, and they are virtual so platform
 * subclasses can supply real answers.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;

namespace Shared.Client.DeviceClaims.Implementations;

/// <summary>
///  Default on demand claim provider.
/// </summary>
public class DefaultOnDemandClaimProvider : IOnDemandClaimProvider
{
    private static string ResolveEnvironmentVariable(Match match)
    {
        return Environment.ExpandEnvironmentVariables(match.Value);
    }

    /// <summary>
    /// A leading '~/' becomes the user profile folder plus the rest of the path, e.g. '~/a.txt'
    /// becomes the profile path followed by '/a.txt'. Each %NAME% token is then expanded, and
    /// variables that are not set stay unchanged.
    /// </summary>
    private string ResolvePath(string path)
    {
        if (path.StartsWith("~/", StringComparison.InvariantCulture) && path.Length >= 1)
        {
            path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + path.Substring(1);
        }

        Regex envVarRegex = new ("(%[a-zA-Z0-9_ ]+%)");
        return envVarRegex.Replace(path, ResolveEnvironmentVariable);
    }

    private FileInfo ResolvedFileInfo(string filePath)
    {
        return new FileInfo(ResolvePath(filePath));
    }

    public long FileSize(string filePath)
    {
        FileInfo fileInfo = ResolvedFileInfo(filePath);
        // Returns -1 for a missing file so callers can tell it apart from an empty one.
        return fileInfo.Exists ? fileInfo.Length : -1;
    }

    public bool FileExists(string filePath)
    {
        return ResolvedFileInfo(filePath).Exists;
    }

    public DateTime FileCreated(string filePath)
    {
        return ResolvedFileInfo(filePath).CreationTimeUtc;
    }

    public DateTime FileUpdated(string filePath)
    {
        return ResolvedFileInfo(filePath).LastWriteTimeUtc;
    }

    public string FileVersion(string filePath)
    {
        FileVersionInfo? versionInfo = FileVersionInfo.GetVersionInfo(ResolvePath(filePath));
        return new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart).ToString();
    }

#pragma warning disable CA5350
    public string? FileSHA512(string filePath)
    {
        if (!FileExists(filePath))
        {
            return null;
        }

        using SHA512 sha512 = SHA512.Create();
        using FileStream? fileStream = File.OpenRead(ResolvePath(filePath));
        // Yields 128 lowercase hex characters without separators, and a missing file returns null
        // instead of throwing.
        return BitConverter.ToString(sha512.ComputeHash(fileStream)).Replace("-", "").ToLower();
    }
#pragma warning restore CA5350

    public virtual bool ProcessRunning(string processName)
    {
        return ProcessList().Contains(processName);
    }

    public virtual ComparableList ProcessList()
    {
        return new ComparableList(Process.GetProcesses().Select(p =>
            {
                // Reading the name can throw if the process has exited or is inaccessible, so such
                // entries become null and are filtered out.
                try
                {
                    return p.ProcessName;
                }
                catch
                {
                    return null;
                }
            })
            .Where(p => p != null).ToList());
    }

    public virtual bool ServiceRunning(string serviceName)
    {
        return false;
    }

    public virtual ComparableList ServiceList()
    {
        return new ComparableList(new List<string?>());
    }

    public virtual bool RegExists(string path)
    {
        return false;
    }

    public virtual string? RegQuery(string path)
    {
        return null;
    }
}
