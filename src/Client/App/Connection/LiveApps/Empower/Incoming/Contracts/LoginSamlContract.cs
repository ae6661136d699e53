/*
 * Call data holding a SwitchUser flag and a LiveAppInstance Guid.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class LoginSamlContract
    {
        public bool SwitchUser { get; set; }
        public Guid LiveAppInstance { get; set; }
    }
}
