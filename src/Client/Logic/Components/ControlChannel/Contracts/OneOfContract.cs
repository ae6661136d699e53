/*
 * A JSON group with an id and a display name, holding its list of actions, each one a
 * OneOfActionContract.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class OneOfContract
{
    [JsonPropertyName("groupId")]
    public string GroupId { get; set; }

    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }

    [JsonPropertyName("actions")]
    public List<OneOfActionContract> Actions { get; set; }
}
