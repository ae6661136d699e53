/*
 * Site states with Down first, so a default value reads as Down.
 */
namespace Shared.Vpn;

public enum VpnSiteStatus
{
    Down,
    Connected,
    Up
}
