using Shared.Client.Logic.Components.ClientApps;

namespace Shared.Client.Logic.Components.Gateway.Interfaces
{
	public interface IGatewayLogicFactory
	{
		/// <summary>
		/// Null when the site has no entitlement token to log in with.
		/// </summary>
		IGatewayLogic? CreateGatewayLogic(string siteId, string gatewayName, string debugName, ClientAppSource clientAppSource);
		int GetNumberOfGateways(string siteId);
	}
}
