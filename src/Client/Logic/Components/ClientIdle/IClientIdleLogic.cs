/*
 * Runs one pass over the sessions at the given time. ClientIdleLogic checks each session's idle
 * timeout, while NullClientIdleLogic does nothing.
 */
using Shared.Base.Types;
using Shared.Client.Logic.Components.Session;

namespace Shared.Client.Logic.Components.ClientIdle;

public interface IClientIdleLogic
{
    Task ProcessAsync(Time currentTime, List<ISessionLogic> sessionLogics);
}
