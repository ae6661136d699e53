using System.Globalization;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Shared.Base.Types;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Debug;
using Shared.Utility.Version;

namespace Client.Platform;

/// <summary>
/// This Linux machine: the OS from /etc/os-release, a device id made once and kept in the data
/// folder, and the network as System.Net.NetworkInformation sees it.
/// </summary>
public class SystemInformationProvider : ISystemInformationProvider
{
    private const string OsReleasePath = "/etc/os-release";
    private IntPtr _display;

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
        return DnsSuffixes(GetFilteredNetworkInterfaces());
    }

    public IEnumerable<string> GetDnsSuffixes()
    {
        return DnsSuffixes(NetworkInterface.GetAllNetworkInterfaces());
    }

    public ComparableList GetMacAddresses()
    {
        return MacAddresses(NetworkInterface.GetAllNetworkInterfaces());
    }

    public ComparableList GetFilteredMacAddresses()
    {
        return MacAddresses(GetFilteredNetworkInterfaces());
    }

    public bool IsAdmin()
    {
        return Environment.IsPrivilegedProcess;
    }

    public string GetClientVersion()
    {
        return ApplicationVersion.Current().Version;
    }

    public string? GetLocale()
    {
        return CultureInfo.CurrentCulture.Name.ToLowerInvariant();
    }

    /// <summary>
    /// This machine has no administrator-defined claims.
    /// </summary>
    public ComparableDictionary GetCustomClaims()
    {
        return new ComparableDictionary(new Dictionary<string, object?>());
    }

    /// <summary>
    /// True when the kernel has netfilter tables loaded.
    /// </summary>
    public bool IsFirewallEnabled()
    {
        const string tables = "/proc/net/ip_tables_names";
        return File.Exists(tables) && File.ReadAllText(tables).Trim().Length > 0;
    }

    /// <summary>
    /// The idle time of the user's X display, as its screen saver counts it. Without a display, or
    /// without libX11 and libXss, the client cannot tell and reports 0.
    /// </summary>
    public int GetUserSecondsIdle()
    {
        try
        {
            if (_display == IntPtr.Zero && Environment.GetEnvironmentVariable("DISPLAY") is { Length: > 0 } name)
            {
                _display = XOpenDisplay(name);
            }
            var info = new XScreenSaverInfo();
            return _display != IntPtr.Zero && XScreenSaverQueryInfo(_display, XDefaultRootWindow(_display), ref info) != 0
                ? (int)(info.Idle / 1000)
                : 0;
        }
        catch (DllNotFoundException)
        {
            return 0;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XScreenSaverInfo
    {
        public nuint Window;
        public int State;
        public int Kind;
        public nuint TilOrSince;
        public nuint Idle;
        public nuint EventMask;
    }

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(string name);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XDefaultRootWindow(IntPtr display);

    [DllImport("libXss.so.1")]
    private static extern int XScreenSaverQueryInfo(IntPtr display, IntPtr drawable, ref XScreenSaverInfo info);

    private static IEnumerable<string> DnsSuffixes(IEnumerable<NetworkInterface> adapters)
    {
        return adapters.Select(adapter => adapter.GetIPProperties().DnsSuffix)
            .Where(suffix => !string.IsNullOrEmpty(suffix))
            .Distinct();
    }

    private static ComparableList MacAddresses(IEnumerable<NetworkInterface> adapters)
    {
        return new ComparableList(adapters.Select(adapter => adapter.GetPhysicalAddress().ToString())
            .Where(address => address.Length > 0)
            .Select(address => string.Join(":", address.Chunk(2).Select(pair => new string(pair))).ToLowerInvariant()));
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
