/*
 * Call data holding only a nullable Id.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class AppCancelledContract
    {
        public string? Id { get; set; }
    }
}
