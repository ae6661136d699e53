namespace Shared.Client.Tokens;

/// <summary>
/// The device claims collected on this machine, by claim name. TokenParser.CreateDeviceClaimsToken
/// turns them into the untrusted claims token sent to the controller and the gateways.
/// </summary>
public class DeviceClaimsToken
{
    public DeviceClaimsToken(Dictionary<string, object?> claims)
    {
        Claims = claims;
    }

    public Dictionary<string, object?> Claims { get; }

    public override string ToString()
    {
        return string.Join(", ", Claims.Select(claim => $"{claim.Key}: {claim.Value}"));
    }
}
