/*
 * A Remedy kind that adds RemedyProperties to the message, action identifier and group kept by the
 * base class.
 */
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class RemedyReason : Remedy
{
    public RemedyReason(string message, RemedyProperties remedyProperties, string actionIdentifier, string? groupId)
        : base(message, actionIdentifier, groupId)
    {
        RemedyProperties = remedyProperties;
    }

    public RemedyProperties RemedyProperties { get; }
}
