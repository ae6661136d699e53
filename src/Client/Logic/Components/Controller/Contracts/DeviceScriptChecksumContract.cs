namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class DeviceScriptChecksumContract
    {
        public string Name { get; set; }
        public string Filename { get; set; }
        public string ChecksumSha256 { get; set; }
    }
}
