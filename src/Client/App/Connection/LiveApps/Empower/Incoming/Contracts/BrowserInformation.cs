/*
 * Browser details nested in SetSystemInformationContract. SetSystemInformationContractLogic reads
 * Version separately and also passes the whole object on to the status provider.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class BrowserInformation
    {
        public string? Name { get; set; }
        public string? Version { get; set; }
        public string? Engine { get; set; }
        public string? TimeZone { get; set; }
        public string? DeviceType { get; set; }
        public string? CpuArch { get; set; }
        public bool IsJavaEnabled { get; set; }
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public string[]? Plugins { get; set; }
    }
}
