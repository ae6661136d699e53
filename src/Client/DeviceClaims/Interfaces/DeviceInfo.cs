/*
 * Holds a device's id, machine name and platform; any of the three may be null.
 */
namespace Shared.Client.DeviceClaims.Interfaces;

public class DeviceInfo
{
    public string? DeviceId { get; set; }
    public string? MachineName { get; set; }
    public string? Platform { get; set; }
}
