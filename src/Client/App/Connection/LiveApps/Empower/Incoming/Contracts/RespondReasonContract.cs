/*
 * Call data holding a nullable Id and Reason text.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class RespondReasonContract
    {
        public string? Id { get; set; }
        public string? Reason { get; set; }
    }
}
