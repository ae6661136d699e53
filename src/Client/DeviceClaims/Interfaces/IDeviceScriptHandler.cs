namespace Shared.Client.DeviceClaims.Interfaces;

public interface IDeviceScriptHandler
{
}
