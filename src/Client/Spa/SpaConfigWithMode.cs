using System.Text.Json.Serialization;

namespace Shared.Client.Spa;

/// <summary>
/// SPA settings as the VPN driver and the TLS shim get them ("spa" of a site).
/// </summary>
public class SpaConfigWithMode
{
    public const string Disabled = "Disabled";
    public const string Enabled = "Enabled";

    [JsonPropertyName("mode")]
    public string Mode { get; set; } = Disabled;

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("key")]
    public string? Key { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is SpaConfigWithMode other && Mode == other.Mode && Name == other.Name && Key == other.Key;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Mode, Name, Key);
    }
}
