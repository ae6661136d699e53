using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Gateway.Interfaces
{
	/// <summary>
	/// The control channel to one gateway of a site, logged in with the session's tokens.
	/// </summary>
	public interface IGatewayLogic : IDisposable
	{
		bool IsConnected { get; }
		bool NeedsUpdate { get; }
		string GatewayName { get; }
		void ForceReconnect();
		void NotifySitesUnreachableUpdated(IEnumerable<string> siteNames);
		void Process(Time currentTime);
	}
}
