namespace Shared.Client.Logic.Components.Gateway.Interfaces
{
	public interface IGatewayLogicFactory
	{
	}
}
