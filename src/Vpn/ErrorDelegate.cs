/*
 * Callback signature that passes a VpnErrorCode together with a message text.
 */
namespace Shared.Vpn;

public delegate void ErrorDelegate(VpnErrorCode code, string message);
