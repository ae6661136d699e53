/*
 * Callback signature that passes its handlers only a site id string.
 */
namespace Shared.Vpn;

public delegate void ControlChannelErrorReceivedDelegate(string siteId);
