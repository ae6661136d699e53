using Shared.Base.Types;

namespace Shared.Client.App.Configuration;

/// <summary>
/// Timeouts of the logic, kept with the settings so that a settings file can change them.
/// </summary>
public class TimeoutSettings
{
    /// <summary>
    /// The wait before the VPN driver is connected again: 1 s after the first failure, doubling
    /// up to 60 s, like the controller's retry timer.
    /// </summary>
    public static RetryTimer CreateBackoffTimeout()
    {
        return new RetryTimerIncreasing(1, 60);
    }

    /// <summary>
    /// Seconds a controller request may take.
    /// </summary>
    public int ConnectionTimeout { get; init; } = 30;

    /// <summary>
    /// Milliseconds the business logic sleeps between two passes.
    /// </summary>
    public int LogicTimeout { get; init; } = 100;

    /// <summary>
    /// Seconds a logged-in session may stay connecting before it reports the sites as failing.
    /// </summary>
    public int ConnectingStatusTimeout { get; init; } = 60;

    /// <summary>
    /// Milliseconds between two scheduled device-claims updates.
    /// </summary>
    public int DeviceClaimsUpdateInterval { get; init; } = 300_000;
}
