using Shared.Client.App;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.DeviceClaims;

public class DeviceClaimsHandler : IDeviceClaimsHandler, IDeviceClaimsTokenConsumer
{
    private readonly Setup _setup;
    private readonly ISystemInformationProvider _systemInformationProvider;
    private readonly IOnDemandClaimProvider _onDemandClaimProvider;
    private readonly IDeviceScriptHandler _deviceScriptHandler;
    private readonly ClientType _clientType;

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
    public DeviceClaimsToken? DeviceClaimsToken { get; }

    public Task StartDeviceClaimsUpdateAsync(List<OnDemandClaimContract> onDemandClaims, List<DeviceScriptChecksumContract> deviceScriptChecksums, Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
    {
        throw new NotImplementedException();
    }

    public void AddReasonClaim(string claimSuffix, string reason)
    {
        throw new NotImplementedException();
    }

    public void CleanUp()
    {
        throw new NotImplementedException();
    }

    public event Action<DeviceClaimsToken?> DeviceClaimsUpdated;
}
