/*
 * Carries a password warning message and its expiry text as an immutable consumable; both are
 * plain strings set once.
 */
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types;

public class PasswordWarningConsumable : IConsumable
{
    public PasswordWarningConsumable(string message, string expires)
    {
        Message = message;
        Expires = expires;
    }

    public string Message { get; }
    public string Expires { get; }
}
