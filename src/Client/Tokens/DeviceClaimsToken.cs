namespace Shared.Client.Tokens;

public class DeviceClaimsToken
{
}
