/*
 * Watches the device's network addresses and DNS suffixes, raising an event when its set of usable
 * addresses changes and suspend or resume events when the device enters or leaves a network whose
 * DNS suffix matches the one in the authorization data. Initialize must run first: it stores an
 * initial address snapshot and subscribes to OS address-change notifications, which reset the
 * check timer. ProcessAsync is then called repeatedly; on each timer expiry it compares the
 * current addresses with the snapshot, restarts the timer and tests the trusted suffix. A match
 * fires OnSuspendAsync once and sets the suspended flag, and a later miss fires OnResume and
 * clears it.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.DeviceNetwork;

public class DeviceNetworkLogic(ITokenProvider tokenProvider, SiteStatusProvider siteStatusProvider, ISystemInformationProvider systemInformationProvider) : IDeviceNetworkLogic
{
    /// <summary>
    /// Interval handed to the retry timer; ProcessAsync restarts the timer after every completed
    /// check.
    /// </summary>
    private const int NetworkCheckFrequency = 30;
    private readonly RetryTimer _checkDeviceNetworkRetryTimer = new RetryTimer(NetworkCheckFrequency);

    private bool _suspended;
    /// <summary>
    /// Null until Initialize runs, and ProcessAsync dereferences it with '!', so Initialize must be
    /// called first; the first tuple element holds the lowercased adapter description, not
    /// adapter.Name.
    /// </summary>
    private HashSet<(string Name, string Ip)>? _adapterIps;
    private NetworkChangeSubscription? _networkChangeSubscription;
    /// <summary>
    /// Static, so the last warned error text is shared across all instances.
    /// </summary>
    private static string? _loggedErrorMessage;

    public event Func<Task>? OnSuspendAsync;
    public event Resume? OnResume;
    public event IpAddressChange? OnIpAddressChange;

    public void Initialize()
    {
        Log.Debug("Getting initial network info.");
        _adapterIps = GetValidAdapterIps();
        Log.Info("Initial network: " + string.Join(", ", _adapterIps));
        _networkChangeSubscription = new NetworkChangeSubscription(ResetTimer);
    }

    /// <summary>
    /// Returns an empty set on any exception, which ProcessAsync treats as no change rather than as
    /// all addresses lost.
    /// </summary>
    private HashSet<(string Name, string Ip)> GetValidAdapterIps()
    {
        try
        {
            var items = new HashSet<(string Name, string Ip)>();

            foreach (var adapter in systemInformationProvider.GetFilteredNetworkInterfaces())
            {
                Log.Debug("Checking adapter " + adapter.Name + ".");
                // Stored as the tuple's Name, so two addresses on one adapter share this
                // description and the HashSet drops exact duplicate pairs.
                var name = adapter.Description.ToLower();

                if (adapter.OperationalStatus != OperationalStatus.Up)
                {
                    Log.Debug("Adapter " + adapter.Name + " is ignored.");

                    continue;
                }

                foreach (
                    var unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    Log.Debug($"Processing address {unicastIPAddressInformation.Address} for adapter {adapter.Name}.");

                    var bytes = unicastIPAddressInformation.Address.GetAddressBytes();

                    var ip = unicastIPAddressInformation.Address.ToString();

                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // Skips the unspecified 0.x range, loopback 127.x, link-local 169.254.x
                        // and the limited broadcast address.
                        if (ip.StartsWith("0.")
                            || ip.StartsWith("127.")
                            || ip.StartsWith("169.254.")
                            || ip == "255.255.255.255")
                        {
                            continue;
                        }

                        if ((bytes[0] & 0xf0) == 0xe0) // IPv4 multicast
                        {
                            continue;
                        }
                    }
                    else if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        // Skips the all-zero address, loopback ::1, the fe80::/10 link-local range
                        // and text beginning "2001::".
                        if (bytes.All(x => x == 0)
                            || ip == "::1"
                            || bytes[0] == 0xfe && (bytes[1] & 0xc0) == 0x80
                            || ip.StartsWith("2001::"))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Address families other than IPv4 and IPv6 are never recorded.
                        continue;
                    }

                    items.Add((name, ip));
                }
            }

            return items;
        }
        catch (Exception e)
        {
            Log.Warn($"GetValidAdapterIps exception: {e}");
        }

        return [];
    }

    public async Task ProcessAsync(Time currentTime)
    {
        // When the site is reported suspended but this instance did not suspend it, the whole
        // check is skipped and the timer is not restarted.
        if (siteStatusProvider.Suspended && !_suspended)
        {
            return;
        }

        if (!_checkDeviceNetworkRetryTimer.HasTimedOut(currentTime))
        {
            return;
        }

        var currentAdapterIps = GetValidAdapterIps();

        // An empty current set never replaces the snapshot, so a moment with no usable addresses
        // raises no change event.
        if (currentAdapterIps.Any() && !_adapterIps!.SetEquals(currentAdapterIps))
        {
            Log.Info($"Device IP address has changed.\nBefore: {string.Join(", ", _adapterIps)}\n"
                     + $"After: {string.Join(", ", currentAdapterIps)}");

            _adapterIps = currentAdapterIps;
            OnIpAddressChange?.Invoke();
        }

        // Restarted only after the address comparison, so the next check waits a full interval
        // unless ResetTimer intervenes.
        _checkDeviceNetworkRetryTimer.RestartTimer(currentTime);

        var trustedDnsSuffix = tokenProvider.AuthorizationData?.TrustedNetworkCheckDnsSuffix;

        Log.Debug("Checking trusted DNS Suffix '" + trustedDnsSuffix + "'.");

        // Suffix findings are logged only while not suspended, which keeps repeated checks on a
        // trusted network quiet.
        if (IsDnsSuffixPresent(trustedDnsSuffix, !_suspended))
        {
            if (_suspended)
            {
                return;
            }

            Log.Info("Running on a trusted network. Suspending.");

            // The flag is set only after the handlers finish, so if one throws, _suspended stays
            // false and the next expiry retries the suspend.
            await OnSuspendAsync.InvokeAsync().ConfigureAwait(false);

            _suspended = true;
        }
        else if (_suspended)
        {
            Log.Info("Running on an untrusted network. Resuming.");

            OnResume?.Invoke();

            _suspended = false;
        }
    }

    private bool IsDnsSuffixPresent(string? trustedDnsSuffix, bool logWhatYouFind)
    {
        try
        {
            return systemInformationProvider.GetFilteredDnsSuffixes().ContainsMatchingDnsSuffix(trustedDnsSuffix, logWhatYouFind);
        }
        catch (Exception e)
        {
            // Identical repeated failures are logged at Warn once and then at Debug, and any
            // failure counts as the suffix being absent.
            var currentErrorMessage = "Error when trying to check if DnsSuffix is set to verify if running in a trusted network. " + e.Message;

            if (currentErrorMessage  != _loggedErrorMessage)
            {
                _loggedErrorMessage = currentErrorMessage;
                Log.Warn(currentErrorMessage);
            }
            else
            {
                Log.Debug(currentErrorMessage);
            }
        }

        return false;
    }

    /// <summary>
    /// Runs from the address-change subscription; it resets the retry timer and applies a 3-second
    /// buffer through the timer's own methods.
    /// </summary>
    private void ResetTimer()
    {
        _checkDeviceNetworkRetryTimer.Reset();
        _checkDeviceNetworkRetryTimer.AddTimeoutBuffer(safetyBufferInSeconds: 3);
    }

    public void Dispose()
    {
        _networkChangeSubscription?.Dispose();
    }
}

/// <summary>
/// The interface's default bodies make Initialize, ProcessAsync and ResetTimeout no-ops for
/// implementers that do not supply them; neither class shown supplies ResetTimeout.
/// </summary>
public interface IDeviceNetworkLogic : IDisposable
{
    event Func<Task>? OnSuspendAsync;
    event Resume? OnResume;
    event IpAddressChange? OnIpAddressChange;

    void Initialize()
    {
    }

    Task ProcessAsync(Time currentTime)
    {
        return Task.CompletedTask;
    }

    void ResetTimeout(int? addSeconds = default)
    {
    }
}
