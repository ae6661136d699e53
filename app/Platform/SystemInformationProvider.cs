using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Debug;

namespace Client.Platform;

/// <summary>
/// This Linux machine: the OS from /etc/os-release, a device id made once and kept in the data
/// folder, and the network as System.Net.NetworkInformation sees it.
/// </summary>
public class SystemInformationProvider : ISystemInformationProvider
{
    private const string OsReleasePath = "/etc/os-release";

    public SystemInformationProvider(string dataDirectory)
    {
        OsInformation = ReadOs();
        DeviceInfo = new DeviceInfo
        {
            DeviceId = ReadOrCreateDeviceId(Path.Combine(dataDirectory, "device-id")),
            MachineName = Environment.MachineName,
            Platform = "linux"
        };
    }

    public Os OsInformation { get; }
    public DeviceInfo DeviceInfo { get; }

    /// <summary>
    /// Loopback and tunnel adapters are left out: neither tells which network the machine is on,
    /// and the tunnel is the client's own.
    /// </summary>
    public IEnumerable<NetworkInterface> GetFilteredNetworkInterfaces()
    {
        return NetworkInterface.GetAllNetworkInterfaces().Where(adapter =>
            adapter.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel));
    }

    public IEnumerable<string> GetFilteredDnsSuffixes()
    {
        return GetFilteredNetworkInterfaces()
            .Select(adapter => adapter.GetIPProperties().DnsSuffix)
            .Where(suffix => !string.IsNullOrEmpty(suffix))
            .Distinct();
    }

    /// <summary>
    /// The folder Log writes to, with the prefix of its files.
    /// </summary>
    public IEnumerable<(string path, string prefix)> GetLogPaths()
    {
        return new List<(string, string)> { (Log.Directory!, Path.GetFileNameWithoutExtension(Log.FileName)) };
    }

    private static Os ReadOs()
    {
        var fields = new Dictionary<string, string>();
        foreach (var line in File.Exists(OsReleasePath) ? File.ReadAllLines(OsReleasePath) : [])
        {
            var parts = line.Split('=', 2);
            if (parts.Length == 2)
            {
                fields[parts[0]] = parts[1].Trim('"');
            }
        }
        return new Os(fields.GetValueOrDefault("NAME") ?? RuntimeInformation.OSDescription, "linux",
            fields.GetValueOrDefault("VERSION_ID"), "desktop",
            RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant(), Environment.MachineName);
    }

    private static string ReadOrCreateDeviceId(string path)
    {
        if (File.Exists(path))
        {
            return File.ReadAllText(path).Trim();
        }
        var deviceId = Guid.NewGuid().ToString();
        JsonFile.WriteText(path, deviceId);
        return deviceId;
    }
}
