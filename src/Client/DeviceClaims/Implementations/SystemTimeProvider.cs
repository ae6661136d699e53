/*
 * Supplies the real UTC clock, which TimingMonitor uses by default.
 */
namespace Shared.Client.DeviceClaims.Implementations;

public class SystemTimeProvider : ITimeProvider
{
    public DateTime UtcNow => DateTime.UtcNow;
}
