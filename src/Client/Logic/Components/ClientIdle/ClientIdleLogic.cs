using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Session;

namespace Shared.Client.Logic.Components.ClientIdle;

/// <summary>
/// On every pass each session judges the user's idle time against its own inactivity timeout,
/// the suspended ones included.
/// </summary>
public class ClientIdleLogic : IClientIdleLogic
{
    private readonly ISystemInformationProvider _systemInformationProvider;

    public ClientIdleLogic(ISystemInformationProvider systemInformationProvider)
    {
        _systemInformationProvider = systemInformationProvider;
    }

    public async Task ProcessAsync(Time currentTime, List<ISessionLogic> sessionLogics)
    {
        var userSecondsIdle = _systemInformationProvider.GetUserSecondsIdle();
        foreach (var sessionLogic in sessionLogics.ToList())
        {
            await sessionLogic.EvaluateIdleTimeoutAsync(userSecondsIdle, currentTime).ConfigureAwait(false);
        }
    }
}
