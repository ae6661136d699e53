/*
 * UiSettingsChanged serializes as type and value, each left out of the JSON when it is 0 or false;
 * UiSettings has no members.
 */
using System.Text.Json.Serialization;
namespace Shared.Client.Logic.Components.Ui.Types
{
    public class UiSettings
    {
    }
    public class UiSettingsChanged
    {
        [JsonPropertyName("type")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int Type;

        [JsonPropertyName("value")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool Value;
    }
}
