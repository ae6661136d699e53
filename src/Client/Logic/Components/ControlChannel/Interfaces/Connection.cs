/*
 * Whether a control channel client is connected or disconnected.
 */
namespace Shared.Client.Logic.Components.ControlChannel.Interfaces;

public enum Connection
{
    Connected,
    Disconnected
}
