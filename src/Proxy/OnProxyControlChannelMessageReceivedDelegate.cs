/*
 * Handler signature for one site's control-channel message, passed untyped as object.
 */
namespace Shared.Proxy
{
    public delegate void OnProxyControlChannelMessageReceivedDelegate(string siteId, object message);
}
