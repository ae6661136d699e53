using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

/// <summary>
/// A prompt a gateway sends: its message, the identifier the answer names, and the one-of group
/// it belongs to (none when sent on its own).
/// </summary>
public abstract class Remedy : IConsumable
{
    protected Remedy(string message, string actionIdentifier, string? groupId)
    {
        Message = message;
        ActionIdentifier = actionIdentifier;
        GroupId = groupId;
    }

    public string Message { get; }
    public string ActionIdentifier { get; }
    public string? GroupId { get; }
}
