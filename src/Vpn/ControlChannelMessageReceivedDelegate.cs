/*
 * Callback signature that passes a site id and an untyped message object.
 */
namespace Shared.Vpn;

public delegate void ControlChannelMessageReceivedDelegate(string siteId, object message);
