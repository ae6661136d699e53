using System.Collections.Concurrent;
using Shared.Client.Logic.Components.Profiles;

namespace Shared.Client.Logic.Components.Session
{
    /// <summary>
    /// The configured profiles and their sessions. Setup changes profiles from any thread; the
    /// changes reach the sessions through the queues, which SessionCollectionLogic empties in its
    /// loop. A queued profile that was removed meanwhile is skipped. Sessions belong to the exact
    /// Profile object they were made for.
    /// </summary>
    public class SessionCollection
    {
        private readonly object _lock = new();
        private readonly List<Profile> _profiles = new();
        private readonly ConcurrentQueue<Profile> _removals = new();
        private readonly ConcurrentQueue<Profile> _additions = new();
        private readonly ConcurrentQueue<Profile> _selections = new();
        private ISessionLogic _currentSessionLogic;
        private Profile? _selectedProfile;

        public event System.Action<ISessionLogic>? OnSessionChanging;
        public event System.Action? OnStartProfileSwitch;
        public List<ISessionLogic> SessionLogics { get; } = new();

        /// <summary>
        /// Subscribers hear of a new session while the old one is still current.
        /// </summary>
        public ISessionLogic CurrentSessionLogic
        {
            get => _currentSessionLogic;
            set
            {
                if (_currentSessionLogic == value)
                {
                    return;
                }

                OnSessionChanging?.Invoke(value);
                _currentSessionLogic = value;
            }
        }

        /// <summary>
        /// A copy, so callers may remove profiles while they go through it.
        /// </summary>
        public IEnumerable<Profile> Profiles
        {
            get
            {
                lock (_lock)
                {
                    return _profiles.ToList();
                }
            }
        }

        /// <summary>
        /// The current session's profile; without one, the profile chosen last, by the user or
        /// for them, unless it was removed.
        /// </summary>
        public Profile? SelectedProfile
        {
            get => CurrentSessionLogic?.Profile ?? _selectedProfile;
            set => _selectedProfile = value;
        }

        public void AddProfile(Profile profile)
        {
            lock (_lock)
            {
                _profiles.Add(profile);
            }
            _additions.Enqueue(profile);
        }

        public void RemoveProfile(Profile profile)
        {
            lock (_lock)
            {
                _profiles.Remove(profile);
                if (_selectedProfile == profile)
                {
                    _selectedProfile = null;
                }
            }
            _removals.Enqueue(profile);
        }

        public bool HasQueuedSessionSelections()
        {
            return !_selections.IsEmpty;
        }

        public bool TryGetSessionLogic(Profile profile, out ISessionLogic sessionLogic)
        {
            sessionLogic = SessionLogics.FirstOrDefault(s => s.Profile == profile);
            return sessionLogic != null;
        }

        /// <summary>
        /// The sessions of the profile's group, or the profile's own session when it has no group.
        /// </summary>
        public bool TryGetSessionLogics(Profile profile, out List<ISessionLogic> sessionLogics)
        {
            sessionLogics = SessionLogics.Where(s => s.Profile == profile ||
                                                     profile.Grouping != null && s.Profile.Grouping?.Name == profile.Grouping.Name)
                .ToList();
            return sessionLogics.Count > 0;
        }

        public bool TryDequeueSessionRemoval(out ISessionLogic sessionLogic)
        {
            while (_removals.TryDequeue(out var profile))
            {
                if (TryGetSessionLogic(profile, out sessionLogic))
                {
                    return true;
                }
            }

            sessionLogic = null!;
            return false;
        }

        public bool TryDequeueSessionAddition(out Profile profile) => TryDequeueConfigured(_additions, out profile);

        public bool TryDequeueSessionSelection(out Profile profile) => TryDequeueConfigured(_selections, out profile);

        /// <summary>
        /// No profile means nothing to select. Otherwise it becomes the selected profile and the
        /// switch counts as started.
        /// </summary>
        public void QueueSessionSelection(Profile? profile)
        {
            if (profile == null)
            {
                return;
            }

            SelectedProfile = profile;
            _selections.Enqueue(profile);
            OnStartProfileSwitch?.Invoke();
        }

        /// <summary>
        /// The profile chosen last, else the one of highest weight (a profile without group counts
        /// as 0), else the first configured; never the excluded one. Null when none is left.
        /// </summary>
        public Profile? GetFirstPrioritizedProfile(Profile? excludedProfile = null)
        {
            lock (_lock)
            {
                var candidates = _profiles.Where(p => p != excludedProfile).ToList();
                if (_selectedProfile != null && candidates.Contains(_selectedProfile))
                {
                    return _selectedProfile;
                }

                return candidates.OrderByDescending(p => p.Grouping?.Weight ?? 0).FirstOrDefault();
            }
        }

        /// <summary>
        /// Each session leaves the list and the current slot before it is disposed.
        /// </summary>
        public async Task ClearSessionsAsync()
        {
            var sessionLogics = SessionLogics.ToList();
            SessionLogics.Clear();
            CurrentSessionLogic = null!;
            foreach (var sessionLogic in sessionLogics)
            {
                await sessionLogic.DisposeAsync().ConfigureAwait(false);
            }
        }

        private bool TryDequeueConfigured(ConcurrentQueue<Profile> queue, out Profile profile)
        {
            while (queue.TryDequeue(out profile!))
            {
                lock (_lock)
                {
                    if (_profiles.Contains(profile))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
