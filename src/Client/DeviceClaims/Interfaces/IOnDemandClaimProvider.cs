using Shared.Base.Types;

namespace Shared.Client.DeviceClaims.Interfaces;

/// <summary>
/// The probes an on-demand claim can ask for: files, processes, services and registry values.
/// </summary>
public interface IOnDemandClaimProvider
{
    long FileSize(string filePath);
    bool FileExists(string filePath);
    DateTime FileCreated(string filePath);
    DateTime FileUpdated(string filePath);
    string FileVersion(string filePath);
    string? FileSHA512(string filePath);
    bool ProcessRunning(string processName);
    ComparableList ProcessList();
    bool ServiceRunning(string serviceName);
    ComparableList ServiceList();
    bool RegExists(string path);
    string? RegQuery(string path);
}
