/*
 * Handler signature for an error on one site's proxy control channel.
 */
namespace Shared.Proxy
{
    public delegate void OnProxyControlChannelErrorReceivedDelegate(string siteId);
}
