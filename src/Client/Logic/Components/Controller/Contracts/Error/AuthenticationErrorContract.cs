/*
 * Authentication error body: the base message plus an optional "failureType" string.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    public class AuthenticationErrorContract : RestErrorContract
    {
        [JsonPropertyName("failureType")]
        public string? FailureType { get; set; }
    }
}
