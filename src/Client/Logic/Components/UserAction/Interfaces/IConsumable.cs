namespace Shared.Client.Logic.Components.UserAction.Interfaces;

public interface IConsumable
{
}
