/*
 * Holds the one flag passed unchanged to StatusProvider.SetAutoStart.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class SetAutoStartContract
    {
        public bool AutoStart { get; set; }
    }
}
