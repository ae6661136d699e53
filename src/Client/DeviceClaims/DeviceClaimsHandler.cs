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
/// request and to the gateways. The claims are what the system information provider tells (see
/// CollectSystemClaims) and the reasons the user gave, each under "reason." + the remedy's claim
/// suffix. A collection that changes the claims raises DeviceClaimsUpdated, and,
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

    /// <summary>
    /// The provider's custom claims come on top, under their own names.
    /// </summary>
    private Dictionary<string, object?> CollectSystemClaims()
    {
        var system = _systemInformationProvider;
        var claims = new Dictionary<string, object?>
        {
            ["os"] = system.OsInformation?.Name,
            ["osVersion"] = system.OsInformation?.Version,
            ["osFamily"] = system.OsInformation?.Family,
            ["architecture"] = system.OsInformation?.Architecture,
            ["machineName"] = system.DeviceInfo?.MachineName,
            ["deviceId"] = system.DeviceInfo?.DeviceId,
            ["platform"] = system.DeviceInfo?.Platform,
            ["clientType"] = _clientType.ToString(),
            ["clientVersion"] = system.GetClientVersion(),
            ["locale"] = system.GetLocale(),
            ["isAdmin"] = system.IsAdmin(),
            ["firewallEnabled"] = system.IsFirewallEnabled(),
            ["macAddresses"] = system.GetFilteredMacAddresses(),
            ["dnsSuffixes"] = system.GetDnsSuffixes().ToList()
        };
        foreach (var (name, value) in system.GetCustomClaims())
        {
            claims[name] = value;
        }
        return claims;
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
