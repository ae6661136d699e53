using System.Text.Json;

namespace Shared.Utility.Json;

/// <summary>
/// System.Text.Json with the options every contract of the project is written for: the names come
/// from [JsonPropertyName], and public fields are included.
/// </summary>
public static class Serializer
{
    public static JsonSerializerOptions DefaultJson { get; } = new()
    {
        IncludeFields = true,
        PropertyNameCaseInsensitive = true
    };

    public static JsonSerializerOptions IndentedJson { get; } = new(DefaultJson) { WriteIndented = true };

    public static string ToJson(object? value, JsonSerializerOptions? options = null)
    {
        return JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), options ?? DefaultJson);
    }

    /// <summary>
    /// Throws JsonException on malformed text; "null" gives null.
    /// </summary>
    public static T ToObject<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, DefaultJson)!;
    }
}
