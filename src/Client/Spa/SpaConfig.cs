using System.Text.Json.Serialization;

namespace Shared.Client.Spa;

/// <summary>
/// The single-packet-authorization key of a profile link or a site. Without a key, SPA is off.
/// </summary>
public class SpaConfig
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("key")]
    public string? Key { get; set; }

    public SpaConfigWithMode ToSpaConfig()
    {
        return new SpaConfigWithMode
        {
            Mode = string.IsNullOrEmpty(Key) ? SpaConfigWithMode.Disabled : SpaConfigWithMode.Enabled,
            Name = Name,
            Key = Key
        };
    }

    public override bool Equals(object? obj)
    {
        return obj is SpaConfig other && Name == other.Name && Key == other.Key;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Name, Key);
    }
}
