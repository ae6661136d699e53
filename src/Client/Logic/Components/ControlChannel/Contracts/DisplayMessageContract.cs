/*
 * JSON body of a display-message request: the message text and the identifier of its action.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class DisplayMessageContract
{
    [JsonPropertyName("message")]
    public string Message { get; set; }

    [JsonPropertyName("actionIdentifier")]
    public string ActionIdentifier { get; set; }
}
