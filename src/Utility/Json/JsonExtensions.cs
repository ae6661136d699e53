/*
 * Lets any object, null included, serialize itself through Serializer.ToJson.
 */
using System.Text.Json;

namespace Shared.Utility.Json;

public static class JsonExtensions
{
    public static string ToJson(this object? value, JsonSerializerOptions? options = null)
    {
        return Serializer.ToJson(value, options);
    }
}
