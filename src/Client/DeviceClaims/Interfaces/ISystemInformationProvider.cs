using System.Net.NetworkInformation;

namespace Shared.Client.DeviceClaims.Interfaces;

public interface ISystemInformationProvider
{
    Os OsInformation { get; }
    DeviceInfo DeviceInfo { get; }
    IEnumerable<NetworkInterface> GetFilteredNetworkInterfaces();

    /// <summary>
    /// A provider that cannot read the DNS suffixes reports none, so no trusted network is found.
    /// </summary>
    IEnumerable<string> GetFilteredDnsSuffixes() => Array.Empty<string>();

    bool IsAlwaysOn() => false;

    /// <summary>
    /// Only the web client learns its system information from the UI; other providers read it
    /// from the machine and keep nothing of it.
    /// </summary>
    void SetWebInformation(string locale, string osName, string? deviceId, object? browser)
    {
    }
}
