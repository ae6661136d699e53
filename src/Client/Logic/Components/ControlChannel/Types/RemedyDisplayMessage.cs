using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class RemedyDisplayMessage : IConsumable
{
    public RemedyDisplayMessage(string message, string actionIdentifier, string? groupId)
    {
        Message = message;
        ActionIdentifier = actionIdentifier;
        GroupId = groupId;
    }

    public string Message { get; }
    public string ActionIdentifier { get; }
    public string? GroupId { get; }
}
