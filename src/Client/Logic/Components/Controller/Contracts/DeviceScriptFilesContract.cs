/*
 * JSON wrapper whose "data" array holds one contract per device script file.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class DeviceScriptFilesContract
    {
        [JsonPropertyName("data")]
        public List<DeviceScriptFileContract> Data { get; set; }
    }
}
