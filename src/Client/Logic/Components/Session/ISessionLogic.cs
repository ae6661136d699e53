/*
 * The view that callers get of one profile's session: its profile, status and controller-defined
 * settings, the pass that drives it, and the controls for suspending, resuming, idling out and
 * logging out.
 */
using Shared.Base.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Session
{
    public interface ISessionLogic : IAsyncDisposable
    {
        Profile Profile { get; }
        ConnectionStatus ConnectionStatus { get; }
        bool IsSuspended { get; }
        /// <summary>
        /// Set by callers, not by the session. ProfileSelectionExtensions tries a session last
        /// while it is under a minute old, and DateTimeOffset.MinValue clears it.
        /// </summary>
        DateTimeOffset UnavailableAt { get; set; }
        IActionCenter ActionCenter { get; }
        SessionDetailsHandler SessionDetailsHandler { get; }
        ControllerDefinedClientSettings ClientSettings { get; }
        string HelpUrl { get; }
        Task ProcessAsync(Time currentTime);
        /// <summary>
        /// Null means reachability could not be judged, as when DNS does not answer. Group
        /// selection keeps such a candidate and drops only a false one.
        /// </summary>
        Task<bool?> IsControllerReachable(CancellationToken cancellationToken);
        Task EvaluateIdleTimeoutAsync(int userSecondsIdle, Time currentTime);
        Task SuspendAsync(bool byPolicy = false);
        void Resume();
        void Logout(bool removeCredentials, ErrorMessage? errorMessage = null);
        bool IsLicenseExpiredErrorMessage();
        void ClearLoginErrorMessage();
        void ResetAllSitesDownTimeStamp();
        void PortalBannerShown();
        Task HandleProfileConfigurationChangedAsync(Func<Task> applyProfileConfiguration);
        Task AbortPendingUserActionsAsync(Type type);
        void LogExtraInfo(string systemTempDir);
    }
}
