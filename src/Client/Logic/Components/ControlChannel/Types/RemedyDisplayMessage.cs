/*
 * A Remedy kind that only shows its message, adding nothing to the base.
 */
namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class RemedyDisplayMessage : Remedy
{
    public RemedyDisplayMessage(string message, string actionIdentifier, string? groupId)
        : base(message, actionIdentifier, groupId)
    {
    }
}
