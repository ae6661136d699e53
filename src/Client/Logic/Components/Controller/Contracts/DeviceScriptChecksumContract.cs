/*
 * JSON entry naming a device script and its file name, with its SHA-256 checksum kept as a string.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class DeviceScriptChecksumContract
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("filename")]
        public string Filename { get; set; }

        [JsonPropertyName("checksumSha256")]
        public string ChecksumSha256 { get; set; }
    }
}
