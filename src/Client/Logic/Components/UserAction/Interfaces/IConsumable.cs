namespace Shared.Client.Logic.Components.UserAction.Interfaces;

/// <summary>
/// Something for the user-action life cycle to turn into a prompt: a remedy, a renewal, a
/// message. The implementing type picks the handler.
/// </summary>
public interface IConsumable
{
}
