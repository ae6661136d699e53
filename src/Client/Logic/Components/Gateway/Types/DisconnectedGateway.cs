/*
 * Serializable record naming a disconnected gateway by site id and gateway id, written under the
 * JSON names "id", "site-id" and "gw-id".
 */
using System;
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Gateway.Types
{
	public class DisconnectedGateway
	{
		[JsonPropertyName("id")]
		public readonly String ConfigId;

		[JsonPropertyName("site-id")]
		public readonly String SiteId;

		[JsonPropertyName("gw-id")]
		public readonly String GatewayId;

		public DisconnectedGateway(String siteId, String gatewayId)
		{
			// ConfigId is the same fixed value for every instance, whatever arguments are given.
			ConfigId = "staticid";
			SiteId = siteId;
			GatewayId = gatewayId;
		}
	}
}
