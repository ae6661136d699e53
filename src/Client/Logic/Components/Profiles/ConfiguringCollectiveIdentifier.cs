namespace Shared.Client.Logic.Components.Profiles;

/// <summary>
/// Names the collective that sends a profile configuration: its CA fingerprint and controller
/// host. Two identifiers are equal when both are, the fingerprint compared without case.
/// </summary>
public class ConfiguringCollectiveIdentifier
{
    public ConfiguringCollectiveIdentifier(string caFingerprint, string controllerHost)
    {
        CaFingerprint = caFingerprint;
        ControllerHost = controllerHost;
    }

    public string CaFingerprint { get; }
    public string ControllerHost { get; }

    public override bool Equals(object? obj)
    {
        return obj is ConfiguringCollectiveIdentifier other
               && string.Equals(CaFingerprint, other.CaFingerprint, StringComparison.OrdinalIgnoreCase)
               && ControllerHost == other.ControllerHost;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(CaFingerprint?.ToLowerInvariant(), ControllerHost);
    }

    public override string ToString()
    {
        return $"{ControllerHost} ({CaFingerprint})";
    }
}
