/*
 * Gives the current time in UTC through an interface that each implementation supplies.
 */
namespace Shared.Client.DeviceClaims;

public interface ITimeProvider
{
    DateTime UtcNow { get; }
}
