/*
 * Signature for handlers told when the driver link's status changes.
 */
namespace Shared.Client.Logic.Components.VpnDriver.DriverCommunication;

public delegate void CommunicationStatusChangedDelegate(VpnDriverCommunicationStatus status);
