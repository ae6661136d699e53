namespace Shared.Client.Logic.Components.UserAction.Interfaces;

/// <summary>
/// Takes the remedies that arrive over a gateway's control channel.
/// </summary>
public interface IRemedyConsumer
{
    Task ConsumeAsync(IConsumable consumable);
}
