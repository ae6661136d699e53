using Shared.Client.App;
using Shared.Client.DeviceClaims.Implementations;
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
/// suffix, and the on-demand claims the controller asks for. A collection that changes the claims
/// raises DeviceClaimsUpdated, and, when the claims had been sent before, DeviceClaimsNeedUpdate so
/// that the entitlements follow.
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
    private const int ScriptTimeoutMilliseconds = 30000;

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

    /// <summary>
    /// The on-demand claims come on top of the system claims, each under its name; a probe that
    /// fails or a script that can't run claims null.
    /// </summary>
    public async Task StartDeviceClaimsUpdateAsync(List<OnDemandClaimContract> onDemandClaims, List<DeviceScriptChecksumContract> deviceScriptChecksums, Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
    {
        Log.Debug("Collecting device claims.");
        var claims = CollectSystemClaims();
        var scripts = PrepareScripts(deviceScriptChecksums ?? [], downloadFunction);
        foreach (var claim in onDemandClaims ?? [])
        {
            claims[claim.Name] = await CollectOnDemandClaimAsync(claim, scripts).ConfigureAwait(false);
        }
        Update(claims);
    }

    /// <summary>
    /// Script name to its path: the scripts on the machine that match their checksums at once,
    /// the others once downloaded, saved and checked again. A download that fails or does not
    /// match its checksum gives no path, so that script is not run.
    /// </summary>
    private Dictionary<string, Task<string?>> PrepareScripts(List<DeviceScriptChecksumContract> checksums,
        Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
    {
        var toDownload = _deviceScriptHandler.CheckScripts(checksums, out var present);
        var scripts = present.ToDictionary(script => script.Key, script => Task.FromResult<string?>(script.Value));
        if (toDownload.Count == 0)
        {
            return scripts;
        }

        var verified = VerifyDownloadAsync(checksums.Where(checksum => toDownload.ContainsKey(checksum.Name)).ToList(),
            Task.Run(() => (List<DeviceScriptFileContract>?)downloadFunction(toDownload.Keys)));
        foreach (var name in toDownload.Keys)
        {
            scripts[name] = PathOfAsync(verified, name);
        }
        return scripts;
    }

    private async Task<Dictionary<string, string>> VerifyDownloadAsync(List<DeviceScriptChecksumContract> checksums, Task<List<DeviceScriptFileContract>?> download)
    {
        await _deviceScriptHandler.SaveScriptsAsync(download).ConfigureAwait(false);
        var mismatched = _deviceScriptHandler.CheckScripts(checksums, out var verified);
        foreach (var name in mismatched.Keys)
        {
            Log.Warn($"Device script '{name}' does not match its checksum after the download. It is not run.");
        }
        return verified;
    }

    private static async Task<string?> PathOfAsync(Task<Dictionary<string, string>> verified, string name)
    {
        return (await verified.ConfigureAwait(false)).GetValueOrDefault(name);
    }

    private async Task<object?> CollectOnDemandClaimAsync(OnDemandClaimContract claim, Dictionary<string, Task<string?>> scripts)
    {
        var provider = _onDemandClaimProvider;
        var args = claim.Args ?? "";
        try
        {
            return claim.Command switch
            {
                "fileSize" => provider.FileSize(args),
                "fileExists" => provider.FileExists(args),
                "fileCreated" => provider.FileCreated(args),
                "fileUpdated" => provider.FileUpdated(args),
                "fileVersion" => provider.FileVersion(args),
                "fileSha512" => provider.FileSHA512(args),
                "processRunning" => provider.ProcessRunning(args),
                "processList" => provider.ProcessList(),
                "serviceRunning" => provider.ServiceRunning(args),
                "serviceList" => provider.ServiceList(),
                "regExists" => provider.RegExists(args),
                "regQuery" => provider.RegQuery(args),
                "runScript" => await RunScriptAsync(claim, scripts).ConfigureAwait(false),
                _ => throw new ArgumentException($"Unknown command '{claim.Command}'.")
            };
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            Log.Warn($"On-demand claim '{claim.Name}' could not be collected. {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Only a script the controller listed runs. A run that timed out while the machine slept is
    /// run once more, since the timeout then says nothing about the script.
    /// </summary>
    private async Task<string?> RunScriptAsync(OnDemandClaimContract claim, Dictionary<string, Task<string?>> scripts)
    {
        if (claim.Script == null || !scripts.TryGetValue(claim.Script, out var script))
        {
            Log.Warn($"On-demand claim '{claim.Name}' runs script '{claim.Script}', which the controller did not list. It is not run.");
            return null;
        }

        using var monitor = new TimingMonitor();
        monitor.Start();
        var output = await _deviceScriptHandler.RunDeviceScriptAsync(script, claim.Args ?? "", ScriptTimeoutMilliseconds, CancellationToken.None).ConfigureAwait(false);
        if (output == null && monitor.SleepDetected())
        {
            Log.Info($"The machine slept while device script '{claim.Script}' ran. Running it again.");
            output = await _deviceScriptHandler.RunDeviceScriptAsync(script, claim.Args ?? "", ScriptTimeoutMilliseconds, CancellationToken.None).ConfigureAwait(false);
        }
        return output;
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
