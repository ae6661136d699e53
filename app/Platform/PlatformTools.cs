using Shared.Client.App.Interfaces;

namespace Client.Platform;

/// <summary>
/// The VPN driver pauses and resumes the client; the logic runs while it is not paused.
/// </summary>
public class PlatformTools : IPlatformTools
{
    public bool Pause { get; set; }

    public bool ShouldIBeRunning => !Pause;

    /// <summary>
    /// Deliberately does nothing: sign-in pages open in the system browser, whose cookies belong
    /// to the user's browser profile. The client holds no cookie store of its own to clear.
    /// </summary>
    public void ClearCookies()
    {
    }
}
