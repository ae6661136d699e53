/*
 * Platform hooks: a pause flag, a run check and cookie clearing.
 */
namespace Shared.Client.App.Interfaces;

public interface IPlatformTools
{
    bool Pause { get; set; }
    bool ShouldIBeRunning { get; }
    void ClearCookies();
}
