/*
 * JSON entry for one device script: its name, file name and contents; System.Text.Json reads the
 * byte array from base64.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class DeviceScriptFileContract
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("filename")]
        public string Filename { get; set; }

        [JsonPropertyName("file")]
        public byte[] File { get; set; }
    }
}
