using Shared.Base.Types;
using Shared.Client.Logic.Components.Session;

namespace Shared.Client.Logic.Components.ClientIdle;

/// <summary>
/// For clients that never sign out on idle.
/// </summary>
public class NullClientIdleLogic : IClientIdleLogic
{
    public Task ProcessAsync(Time currentTime, List<ISessionLogic> sessionLogics)
    {
        // Deliberately nothing: idle time is not watched.
        return Task.CompletedTask;
    }
}
