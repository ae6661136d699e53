/*
 * JSON body of a send-logs request, carrying the id and hostname that HandleSendLogs takes.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class SendLogsContract
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("hostname")]
    public string Hostname { get; set; }
}
