using System.Text.Json.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
    /// <summary>
    /// What a UI call returns: whether the client took it, and if not, why. A query also carries
    /// its answer in "result".
    /// </summary>
    public class ResponseContract
    {
        [JsonPropertyName("success")]
        public bool Success { get; init; }

        [JsonPropertyName("error")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Error { get; init; }

        [JsonPropertyName("result")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public object? Result { get; init; }

        public static ResponseContract Taken(object? result = null)
        {
            return new ResponseContract { Success = true, Result = result };
        }

        public static ResponseContract Refused(string error)
        {
            return new ResponseContract { Success = false, Error = error };
        }
    }
}
