using Shared.Base.Types;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Factory;
using Shared.Client.Logic.Components.ClientIdle;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Debug;
using Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Drives all sessions held in sessionCollection. Each ProcessAsync pass applies queued
    /// removals, then additions, then selections, and only then processes the current session.
    /// </summary>
    public class SessionCollectionLogic(SessionLogicFactory sessionLogicFactory, SessionCollection sessionCollection, IClientIdleLogic idleLogic) : IAsyncDisposable
    {      
        public event System.Action OnSendCurrentState;
        public event FinishProfileSwitchDelegate OnFinishProfileSwitch;
        public event Action<string> OnProfileSelected;

        private List<ISessionLogic> SessionLogics => sessionCollection.SessionLogics;
        private ISessionLogic CurrentSessionLogic
        {
            get => sessionCollection.CurrentSessionLogic;
            set => sessionCollection.CurrentSessionLogic = value;
        }

        private CancellationTokenSource _profileSelectionCts;
        public void AbortProfileSelection()
        {
            _profileSelectionCts?.Cancel();
        }
        
        /// <summary>
        /// Profile selecting is still running and the used has not pressed Abort profile selection. 
        /// </summary>
        public bool ProfileSelectionOngoing => _profileSelectionCts?.IsCancellationRequested == false ||
                                               sessionCollection.HasQueuedSessionSelections();

        /// <summary>
        /// True only when the current profile's grouping weight is exactly zero. It is false when
        /// there is no current session, profile or grouping.
        /// </summary>
        public bool IsFallbackSession()
        {
            if (CurrentSessionLogic?.Profile?.Grouping?.Weight == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a time stamp, which indicates if the profile was already unavailable last connection and when.
        /// This information is required for gateway selection, especially when entitlement based mode is active.
        /// </summary>
        public DateTimeOffset GetFirstUnavailableAtInGroup()
        {
            // Requires a current session; with none this throws before the group lookup.
            Profile profile = CurrentSessionLogic.Profile;

            // CurrentSessionLogic.UnavailableAt does not work, because stop sessions are removed and create new.
            if (!sessionCollection.TryGetSessionLogics(profile, out List<ISessionLogic> sessionLogics))
            {
                return DateTimeOffset.MinValue;
            }

            // Enforce the worst timestamps of the group to be used, because the next sites
            // might have different sites from the current/previous profile creating issues.
            return sessionLogics.Min(s => s.UnavailableAt);
        }
        
        /// <summary>
        /// Removals run first because removing the current session queues a new selection, which
        /// the selection loop below handles in the same pass. Additions run before selections so
        /// that a selected profile already has its session. Returns false, and skips idle and
        /// session processing, when no session could be made current.
        /// </summary>
        public async Task<bool> ProcessAsync(Time currentTime)
        {
            while (sessionCollection.TryDequeueSessionRemoval(out ISessionLogic sessionToRemove))
            {
                await RemoveSessionAsync(sessionToRemove).ConfigureAwait(false);
            }

            while (sessionCollection.TryDequeueSessionAddition(out Profile profileToAdd))
            {
                await CreateSessionLogicAsync(profileToAdd);
            }

            while (sessionCollection.TryDequeueSessionSelection(out Profile profileToSelect))
            {
                await ProcessSwitchSessionAsync(currentTime, profileToSelect);
            }

            // If a site with top priority (like in a group) is selected, but the session is not created yet, pick it.
            if (CurrentSessionLogic == null)
            {
                Profile profile = sessionCollection.GetFirstPrioritizedProfile();
                if (profile != null)
                {
                    Log.Info("No current session logic, selecting the highest prioritized profile.");
                    await ProcessSwitchSessionAsync(currentTime, profile);
                }
            }

            // If there is still no session, we are done here.
            if (CurrentSessionLogic == null)
            {
                return false;
            }

            await idleLogic.ProcessAsync(currentTime, SessionLogics);
            await CurrentSessionLogic.ProcessAsync(currentTime);

            return true;
        }

        /// <summary>
        /// A fresh token source per switch lets AbortProfileSelection cancel only this selection.
        /// ProfileSelectionOngoing reads true while it exists and is not cancelled.
        /// </summary>
        private async Task ProcessSwitchSessionAsync(Time currentTime, Profile profile)
        {
            Log.Info($"Switching to {profile.ToLogString()}");
            _profileSelectionCts = new CancellationTokenSource();
            // Sent after the token source exists, so the reported state already shows a selection
            // in progress.
            OnSendCurrentState?.Invoke();

            // Captured before the switch so the finally block can tell whether the profile
            // actually changed.
            string lastProfileId = CurrentSessionLogic?.Profile?.ExtractedId;
            List<ISessionLogic> sessionLogics = null;

            try
            {
                // A logged-in previous session is suspended and processed once so the suspension
                // takes effect before another session is chosen.
                if (CurrentSessionLogic?.ConnectionStatus.IsLoggedIn() == true)
                {
                    Log.Info($"Suspending the previous {CurrentSessionLogic.Profile.ToLogString()}");
                    await CurrentSessionLogic.SuspendAsync(byPolicy: false);
                    await CurrentSessionLogic.ProcessAsync(currentTime);
                }

                sessionLogics = await FindOrCreateSessionLogicsAsync(profile);

                // On cancellation this assignment never happens, so the previous session stays
                // current.
                CurrentSessionLogic = await sessionLogics.SelectSessionLogicAsync(currentTime.ToDateTimeOffset(), _profileSelectionCts.Token);
            }
            catch (OperationCanceledException)
            {
                Log.Info("Profile selection was aborted by user. Keeping the previous profile.");
                
                // Was the first profile, select anyway to avoid null exceptions.
                if (CurrentSessionLogic == null)
                {
                    Log.Info("No previous profile. Selecting profile in group.");
                    // Cancellation is ignored here; a weight-based pick guarantees some session
                    // after the very first switch.
                    CurrentSessionLogic = sessionLogics.SelectSessionLogicOnWeight(new Random());
                }
            }
            finally
            {
                // Nulling the source ends ProfileSelectionOngoing unless selections are still
                // queued, and makes a later AbortProfileSelection a no-op. This block also runs on
                // other exceptions, which then propagate.
                _profileSelectionCts.Dispose();
                _profileSelectionCts = null;

                if (CurrentSessionLogic?.Profile?.ExtractedId != null)
                {
                    OnProfileSelected?.Invoke(CurrentSessionLogic.Profile.ExtractedId);
                }

                // The login error is cleared only when the profile id changed, and never while a
                // license-expired error is shown.
                if (CurrentSessionLogic?.Profile?.ExtractedId != lastProfileId)
                {
                    if (CurrentSessionLogic?.IsLicenseExpiredErrorMessage() == false) // L-422 Don't clear error message if license error state, or user doesn't know why login fails.
                    {
                        CurrentSessionLogic?.ClearLoginErrorMessage();
                    }
                }
                
                CurrentSessionLogic?.ResetAllSitesDownTimeStamp();

                OnFinishProfileSwitch?.Invoke();
                OnSendCurrentState?.Invoke();
            }

            // Reached only after a successful or cancelled selection; a suspended chosen session
            // is resumed here.
            if (CurrentSessionLogic?.IsSuspended == true)
            {
                Log.Info($"Resuming {CurrentSessionLogic.Profile.ToLogString()}.");
                CurrentSessionLogic.Resume();
            }

            Log.Info($"Switched to {CurrentSessionLogic?.Profile?.ToLogString() ?? "[NO PROFILE]"}.");
        }

        /// <summary>
        /// Returns the profile's existing group, or a new one-element list holding a freshly
        /// created session.
        /// </summary>
        private async Task<List<ISessionLogic>> FindOrCreateSessionLogicsAsync(Profile profile)
        {
            if (!sessionCollection.TryGetSessionLogics(profile, out List<ISessionLogic> sessionLogics))
            {
                sessionLogics = new List<ISessionLogic>(1)
                {
                    await CreateSessionLogicAsync(profile)
                };
            }

            return sessionLogics;
        }

        /// <summary>
        /// A profile already present is skipped, so the list keeps at most one session per profile.
        /// </summary>
        private void AddSessionLogic(ISessionLogic sessionLogic)
        {
            if (sessionCollection.TryGetSessionLogic(sessionLogic.Profile, out ISessionLogic oldSessionLogic))
            {
                // because it is already added vith reference type in CreateSessionLogicAsync we don't need to dispose here
                return;
            }

            SessionLogics.Add(sessionLogic);
        }

        private async Task<ISessionLogic> CreateSessionLogicAsync(Profile profile)
        {
            if (sessionCollection.TryGetSessionLogic(profile, out ISessionLogic existing))
            {
                // L-1357: We are vulnerable to a situation where a session is stopped and re-created unnecessarily.
                // At some point CreateSessionLogics is called twice by a thread overflow where the currentProfile is null.
                // This case makes sure that an already created session is not going to be created again.
                Log.Warn($"Session for {profile.ToLogString()} already exists ");
                return existing;
            }

            Log.Info($"Creating session for {profile.ToLogString()}.");
            SessionLogic sessionLogic = await sessionLogicFactory.CreateAsync(profile);
            AddSessionLogic(sessionLogic);

            return sessionLogic;
        }

        private async Task RemoveSessionAsync(ISessionLogic session)
        {
            Log.Info($"Removing session {session.Profile.ToLogString()}.");
            // An unknown or already removed session is neither disposed nor reported.
            if (!SessionLogics.Remove(session))
            {
                Log.Info("Could not find the session.");
                return;
            }

            // When the current session is removed, a replacement profile is queued, and the same
            // ProcessAsync pass picks it up.
            if (session == CurrentSessionLogic)
            {
                CurrentSessionLogic = null;
                sessionCollection.QueueSessionSelection(sessionCollection.GetFirstPrioritizedProfile(session.Profile));
            }

            // Disposed only after leaving the list and the current slot, so nothing drives a
            // disposed session.
            await session.DisposeAsync().ConfigureAwait(false);
            
            OnSendCurrentState?.Invoke();
        }

        public async Task SuspendAsync()
        {
            if (CurrentSessionLogic != null)
            {
                await CurrentSessionLogic.SuspendAsync(byPolicy: false);
            }
        }
        
        public void Resume()
        {
            if (CurrentSessionLogic?.IsSuspended == true)
            {
                CurrentSessionLogic.Resume();
            }
        }

        public void Logout(bool removeCredentials, ErrorMessage errorMessage = null)
        {
            CurrentSessionLogic?.Logout(removeCredentials, errorMessage);
            // Raised even when there is no current session.
            OnFinishProfileSwitch?.Invoke();
        }

        public void PortalBannerShown()
        {
            CurrentSessionLogic?.PortalBannerShown();
        }
        
        /// <summary>
        /// Requires a current session.
        /// </summary>
        public async Task AddProfileConfigurationUserActionAsync(Func<Task> applyProfileConfiguration)
        {
            await CurrentSessionLogic.HandleProfileConfigurationChangedAsync(applyProfileConfiguration);
        }

        /// <summary>
        /// Requires a current session.
        /// </summary>
        public async Task RemoveProfileConfigurationUserActionAsync()
        {
            await CurrentSessionLogic.AbortPendingUserActionsAsync(typeof(ProfileConfigurationUpdateAction)).ConfigureAwait(false);
        }

        public async ValueTask DisposeAsync()
        {
            await sessionCollection.ClearSessionsAsync().ConfigureAwait(false);
        }
    }
}
