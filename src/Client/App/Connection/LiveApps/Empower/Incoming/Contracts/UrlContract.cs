/*
 * Url, read as empty when null, and an AutoLogin flag that only SetMimeUrlContractLogic uses.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class UrlContract
    {
        public string? Url { get; set; }
        public bool AutoLogin { get; set; }
    }
}
