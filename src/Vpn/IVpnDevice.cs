namespace Shared.Vpn;

public interface IVpnDevice
{
}
