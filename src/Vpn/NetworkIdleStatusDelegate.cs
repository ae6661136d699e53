/*
 * Callback signature that passes an unsigned count of idle seconds.
 */
namespace Shared.Vpn;

public delegate void NetworkIdleStatusDelegate(uint secondsIdle);
