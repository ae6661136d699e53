/*
 * The two states of the driver link, reported through CommunicationStatusChangedDelegate.
 */
namespace Shared.Client.Logic.Components.VpnDriver;

public enum VpnDriverCommunicationStatus
{
    Disconnected,
    Connected
}
