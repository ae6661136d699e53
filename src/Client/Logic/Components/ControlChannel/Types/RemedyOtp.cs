using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class RemedyOtp : IConsumable
{
    public RemedyOtp(string message, RemedyProperties remedyProperties, string actionIdentifier, string? groupId)
    {
    }
}
