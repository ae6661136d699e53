using System.Text.Json;
using System.Text.Json.Serialization;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    public class NotAcceptableRestErrorContract : RestErrorContract
    {
        [JsonPropertyName("maxSupportedVersion")]
        public int MaxSupportedVersion { get; set; }

        [JsonPropertyName("minSupportedVersion")]
        public int MinSupportedVersion { get; set; }

        /// <summary>
        /// A body that is empty or not this JSON gives a contract with both versions 0.
        /// </summary>
        public static NotAcceptableRestErrorContract FromBody(string? body)
        {
            try
            {
                return string.IsNullOrEmpty(body) ? new() : Serializer.ToObject<NotAcceptableRestErrorContract>(body) ?? new();
            }
            catch (JsonException)
            {
                return new();
            }
        }
    }
}
