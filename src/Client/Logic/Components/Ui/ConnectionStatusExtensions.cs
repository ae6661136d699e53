/*
 * Sorts ConnectionStatus values into connected, logged-in and disconnected groups for quick state
 * checks.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public static class ConnectionStatusExtensions
    {
        public static bool IsConnected(this ConnectionStatus connectionStatus)
        {
            return connectionStatus == ConnectionStatus.Connected       ||
                   connectionStatus == ConnectionStatus.Connected2Fa    ||
                   connectionStatus == ConnectionStatus.ConnectedX509;
        }
        
        public static bool IsLoggedIn(this ConnectionStatus connectionStatus)
        {
            // Connecting counts as logged in, so a session that is still being set up passes this
            // check while IsConnected fails.
            return connectionStatus.IsConnected() || connectionStatus == ConnectionStatus.Connecting;
        }

        public static bool IsDisconnected(this ConnectionStatus connectionStatus)
        {
            // Disconnecting already counts as disconnected.
            return connectionStatus == ConnectionStatus.Disconnected ||
                   connectionStatus == ConnectionStatus.Disconnecting;
        }
    }
}
