/*
 * Callback signature that hands its handlers one bool, the connected flag.
 */
namespace Shared.Vpn;

public delegate void ConnectionChangedDelegate(bool connected);
