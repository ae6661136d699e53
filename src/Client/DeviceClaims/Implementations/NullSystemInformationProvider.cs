/*
 * Supplies fixed placeholder system information: not admin, version '1.0', locale 'en_us' and a
 * single custom claim. It reports no MAC addresses, interfaces or DNS suffixes, and the firewall
 * as off.
 */
using System.Net.NetworkInformation;
using Shared.Debug;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;

namespace Shared.Client.DeviceClaims.Implementations;

public class NullSystemInformationProvider : ISystemInformationProvider
{
    public Os OsInformation
    {
        get
        {
            string name = PlatformInformation.PrintOs();
            // Name and family are both the PrintOs string. The machine name is always null,
            // because DeviceInfo sets it so.
            return new Os(name, name, "x", "desktop", "x64", DeviceInfo.MachineName);
        }
    }

    /// <summary>
    /// A new DeviceInfo is built on each read, so every access returns a different random DeviceId.
    /// </summary>
    public DeviceInfo DeviceInfo => new DeviceInfo
    {
        DeviceId = Guid.NewGuid().ToString(),
        MachineName = null,
        Platform = "all"
    };

    public bool IsAdmin()
    {
        return false;
    }

    public string GetClientVersion()
    {
        return "1.0";
    }

    public string GetLocale()
    {
        return "en_us";
    }

    public ComparableDictionary GetCustomClaims()
    {
        return new ComparableDictionary(new Dictionary<string, object?>()
        {
            { "custom", "custom1" }
        });
    }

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

    public bool IsFirewallEnabled()
    {
        return false;
    }
}
