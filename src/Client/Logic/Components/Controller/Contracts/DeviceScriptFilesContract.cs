namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class DeviceScriptFilesContract
    {
        public List<DeviceScriptFileContract> Data { get; set; }
    }
}
