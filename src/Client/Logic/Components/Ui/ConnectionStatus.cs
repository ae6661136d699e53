/*
 * Connection states for the UI, including in-progress and partial states between connected and
 * disconnected.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public enum ConnectionStatus
    {
        None,
        Idle,
        Connecting,
        Connected,
        Connected2Fa,
        ConnectedX509,
        NoneConnected,
        PartiallyConnected,
        Disconnecting,
        Disconnected
    }
}
