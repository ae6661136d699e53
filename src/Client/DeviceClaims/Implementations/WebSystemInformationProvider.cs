/*
 * Reports system information for a browser client, where most values come from the page through
 * SetWebInformation rather than from the host. Until that call, the OS name, locale and browser
 * are null. OsInformation is rebuilt on each read from these fields, with the family derived by
 * ParseFamily and the machine name taken from the host. Hardware and network queries return empty
 * results, and the admin and firewall checks return false.
 */
using System.Net.NetworkInformation;
using Shared.Base.Types;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Debug;
using Shared.Utility.Version;

namespace Shared.Client.DeviceClaims.Implementations;

public class WebSystemInformationProvider : ISystemInformationProvider
{
    private readonly string _logDirectory;
    private string? _locale;
    private string? _osName;
    private BrowserInformation? _browser;

    public WebSystemInformationProvider(string logDirectory)
    {
        _logDirectory = logDirectory;
        DeviceInfo = new DeviceInfo
        {
            MachineName = Environment.MachineName,
            Platform = "web"
        };
    }

    /// <summary>
    /// Created once in the constructor, and SetWebInformation later fills DeviceId on this same
    /// instance.
    /// </summary>
    public DeviceInfo DeviceInfo { get; }

    public Os OsInformation => new(
        _osName,
        ParseFamily(_osName),
        "unknown",
        _browser?.DeviceType,
        "unknown",
        DeviceInfo.MachineName
    );
    
    public ComparableList GetMacAddresses()
    {
        return new ComparableList();
    }

    public ComparableList GetFilteredMacAddresses()
    {
        return GetMacAddresses();
    }

    public IEnumerable<NetworkInterface> GetFilteredNetworkInterfaces()
    {
        return Array.Empty<NetworkInterface>();
    }

    public IEnumerable<string> GetDnsSuffixes()
    {
        return Array.Empty<string>();
    }

    public string GetClientVersion()
    {
        return ApplicationVersion.Current().Version;
    }

    public ComparableDictionary GetCustomClaims()
    {
        return new ComparableDictionary(new Dictionary<string, object?>()
        {
            { "browser", _browser }
        });
    }

    /// <summary>
    /// Matches by substring on the lowercased name: 'Ubuntu 22' gives 'linux', 'macOS 14' gives
    /// 'macOS' and 'Windows 11' gives 'windows'. An unknown name comes back lowercased, and null
    /// gives an empty string.
    /// </summary>
    private static string ParseFamily(string? osName)
    {
        string? lowerOsName = osName?.ToLower();
        if (lowerOsName == null)
        {
            return "";
        }

        if (lowerOsName.Contains("ubuntu") || lowerOsName.Contains("fedora") || lowerOsName.Contains("centos"))
        {
            return "linux";
        }

        if (lowerOsName.Contains("macos"))
        {
            return "macOS";
        }

        return lowerOsName.Contains("windows") ? "windows" : lowerOsName;
    }

    public string? GetLocale()
    {
        return _locale;
    }

    public bool IsAdmin()
    {
        return false;
    }

    public bool IsFirewallEnabled()
    {
        return false;
    }

    public void SetWebInformation(string locale, string osName, string? deviceId, object? browser)
    {
        // The locale is stored lowercased, e.g. 'en-US' becomes 'en-us'.
        _locale = locale.ToLower();
        _osName = osName;
        DeviceInfo.DeviceId = deviceId;
        // The cast throws InvalidCastException if browser is anything other than
        // BrowserInformation or null.
        _browser = (BrowserInformation?)browser;
        if (_browser != null)
        {
            Log.Info($"Browser: {_browser.Name} {_browser.Version}, " +
                     $"Web Engine: {_browser.Engine}, " +
                     $"TimeZone: {_browser.TimeZone}, " +
                     $"DeviceType: {_browser.DeviceType}, " +
                     $"CPUArch: {_browser.CpuArch}, " +
                     $"IsJavaEnabled: {_browser.IsJavaEnabled}, " +
                     $"ScreenResolution: {_browser.ScreenWidth}x{_browser.ScreenHeight}, " +
                     $"Nr. of Plugins: {_browser.Plugins?.Length}");
        }
    }

    /// <summary>
    /// Each entry pairs a log subdirectory under the constructor's directory with its file prefix.
    /// </summary>
    public IEnumerable<(string path, string prefix)> GetLogPaths()
    {
        return new List<(string, string)>
        {
            (Path.Combine(_logDirectory, "application"), "application"),
            (Path.Combine(_logDirectory, "driver"), "driver")
        };
    }
}
