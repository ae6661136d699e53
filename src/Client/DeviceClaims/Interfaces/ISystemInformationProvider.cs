using System.Net.NetworkInformation;
using Shared.Base.Types;

namespace Shared.Client.DeviceClaims.Interfaces;

public interface ISystemInformationProvider
{
    Os OsInformation { get; }
    DeviceInfo DeviceInfo { get; }
    IEnumerable<NetworkInterface> GetFilteredNetworkInterfaces();
    bool IsAdmin();
    string GetClientVersion();
    string? GetLocale();
    ComparableDictionary GetCustomClaims();
    ComparableList GetMacAddresses();
    ComparableList GetFilteredMacAddresses();
    IEnumerable<string> GetDnsSuffixes();
    bool IsFirewallEnabled();

    /// <summary>
    /// A provider that cannot read the DNS suffixes reports none, so no trusted network is found.
    /// </summary>
    IEnumerable<string> GetFilteredDnsSuffixes() => Array.Empty<string>();

    bool IsAlwaysOn() => false;

    /// <summary>
    /// Seconds since the user last used keyboard or mouse. A provider that cannot tell reports 0,
    /// so only network inactivity can sign out on idle.
    /// </summary>
    int GetUserSecondsIdle() => 0;

    /// <summary>
    /// Only the web client learns its system information from the UI; other providers read it
    /// from the machine and keep nothing of it.
    /// </summary>
    void SetWebInformation(string locale, string osName, string? deviceId, object? browser)
    {
    }

    /// <summary>
    /// A provider that writes no logs of its own has none to add to a log package.
    /// </summary>
    IEnumerable<(string path, string prefix)> GetLogPaths() => Array.Empty<(string, string)>();
}
