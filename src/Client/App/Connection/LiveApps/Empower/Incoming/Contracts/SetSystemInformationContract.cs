/*
 * The browser's system report. SetSystemInformationContractLogic passes each field on under the
 * null-forgiving operator, so nulls reach the status provider as they are.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class SetSystemInformationContract
    {
        public string? Locale { get; set; }
        public string? Os { get; set; }
        public string? DeviceId { get; set; }
        public BrowserInformation? Browser { get; set; }
        public string? Host { get; set; }
    }
}
