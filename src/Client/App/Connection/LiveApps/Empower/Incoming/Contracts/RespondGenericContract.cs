/*
 * Holds the Id by which the shown respond logics find prompts.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class RespondGenericContract
    {
        public string? Id { get; set; }
    }
}
