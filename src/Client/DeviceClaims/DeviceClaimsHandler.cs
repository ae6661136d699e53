using System.Net.NetworkInformation;
using Shared.Client.App;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.DeviceClaims;

/// <summary>
/// Collects this device's claims into the device claims token that goes with the authorization
/// request and to the gateways. The claims are what the system information provider tells
/// ("os", "osVersion", "osFamily", "architecture", "machineName", "deviceId", "platform",
/// "clientType", "macAddresses") and the reasons the user gave, each under "reason." + the
/// remedy's claim suffix. A collection that changes the claims raises DeviceClaimsUpdated, and,
/// when the claims had been sent before, DeviceClaimsNeedUpdate so that the entitlements follow.
/// </summary>
public class DeviceClaimsHandler : IDeviceClaimsHandler, IDeviceClaimsTokenConsumer
{
    private readonly Setup _setup;
    private readonly ISystemInformationProvider _systemInformationProvider;
    private readonly IOnDemandClaimProvider _onDemandClaimProvider;
    private readonly IDeviceScriptHandler _deviceScriptHandler;
    private readonly ClientType _clientType;
    private readonly Dictionary<string, string> _reasons = new();
    private readonly object _lock = new();

    public DeviceClaimsHandler(Setup setup, ISystemInformationProvider systemInformationProvider,
        IOnDemandClaimProvider onDemandClaimProvider, IDeviceScriptHandler deviceScriptHandler, ClientType clientType)
    {
        _setup = setup;
        _systemInformationProvider = systemInformationProvider;
        _onDemandClaimProvider = onDemandClaimProvider;
        _deviceScriptHandler = deviceScriptHandler;
        _clientType = clientType;
    }

    public event Action? DeviceClaimsNeedUpdate;
    public event Action<DeviceClaimsToken?>? DeviceClaimsUpdated;
    public DeviceClaimsToken? DeviceClaimsToken { get; private set; }

    public Task StartDeviceClaimsUpdateAsync(List<OnDemandClaimContract> onDemandClaims, List<DeviceScriptChecksumContract> deviceScriptChecksums, Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
    {
        Log.Debug("Collecting device claims.");
        Update(CollectSystemClaims());
        return Task.CompletedTask;
    }

    public void AddReasonClaim(string claimSuffix, string reason)
    {
        lock (_lock)
        {
            _reasons[claimSuffix] = reason;
        }
        Update(new Dictionary<string, object?>(DeviceClaimsToken?.Claims ?? CollectSystemClaims()));
    }

    public void CleanUp()
    {
        lock (_lock)
        {
            _reasons.Clear();
            DeviceClaimsToken = null;
        }
        _deviceScriptHandler.CleanUp();
    }

    private Dictionary<string, object?> CollectSystemClaims()
    {
        var os = _systemInformationProvider.OsInformation;
        var device = _systemInformationProvider.DeviceInfo;
        return new Dictionary<string, object?>
        {
            ["os"] = os?.Name,
            ["osVersion"] = os?.Version,
            ["osFamily"] = os?.Family,
            ["architecture"] = os?.Architecture,
            ["machineName"] = device?.MachineName,
            ["deviceId"] = device?.DeviceId,
            ["platform"] = device?.Platform,
            ["clientType"] = _clientType.ToString(),
            ["macAddresses"] = _systemInformationProvider.GetFilteredNetworkInterfaces()
                .Select(adapter => adapter.GetPhysicalAddress())
                .Where(address => !address.Equals(PhysicalAddress.None))
                .Select(address => string.Join(":", address.GetAddressBytes().Select(b => b.ToString("x2"))))
                .Distinct()
                .ToList()
        };
    }

    private void Update(Dictionary<string, object?> claims)
    {
        DeviceClaimsToken token;
        bool sentBefore;
        lock (_lock)
        {
            foreach (var (suffix, reason) in _reasons)
            {
                claims["reason." + suffix] = reason;
            }

            if (DeviceClaimsToken != null && TokenParser.CreateDeviceClaimsToken(DeviceClaimsToken) == TokenParser.CreateDeviceClaimsToken(new DeviceClaimsToken(claims)))
            {
                return;
            }

            sentBefore = DeviceClaimsToken != null;
            token = new DeviceClaimsToken(claims);
            DeviceClaimsToken = token;
        }

        Log.Info($"Device claims updated: {token}");
        DeviceClaimsUpdated?.Invoke(token);
        if (sentBefore)
        {
            DeviceClaimsNeedUpdate?.Invoke();
        }
    }
}
