using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class RemedyReason : IConsumable
{
    public RemedyReason(string message, RemedyProperties remedyProperties, string actionIdentifier, string? groupId)
    {
        Message = message;
        RemedyProperties = remedyProperties;
        ActionIdentifier = actionIdentifier;
        GroupId = groupId;
    }

    public string Message { get; }
    public RemedyProperties RemedyProperties { get; }
    public string ActionIdentifier { get; }
    public string? GroupId { get; }
}
