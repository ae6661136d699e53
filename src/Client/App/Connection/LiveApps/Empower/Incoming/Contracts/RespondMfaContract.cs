/*
 * Call data holding a nullable Id and a nullable Pin.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class RespondMfaContract
    {
        public string? Id { get; set; }
        public string? Pin { get; set; }
    }
}
