using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Session;

namespace Shared.Client.Logic.Components.ClientIdle;

public class ClientIdleLogic : IClientIdleLogic
{
    public ClientIdleLogic(ISystemInformationProvider systemInformationProvider)
    {
    }

    public Task ProcessAsync(Time currentTime, List<ISessionLogic> sessionLogics)
    {
        throw new NotImplementedException();
    }
}
