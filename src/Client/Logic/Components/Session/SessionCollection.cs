using Shared.Client.Logic.Components.Profiles;

namespace Shared.Client.Logic.Components.Session
{
    public class SessionCollection
    {
        public event System.Action<ISessionLogic>? OnSessionChanging;
        public event System.Action? OnStartProfileSwitch;
        public List<ISessionLogic> SessionLogics { get; } = new();
        public ISessionLogic CurrentSessionLogic { get; set; }
        public IEnumerable<Profile> Profiles { get; }
        public Profile? SelectedProfile { get; }

        public bool HasQueuedSessionSelections()
        {
            throw new NotImplementedException();
        }

        public bool TryGetSessionLogic(Profile profile, out ISessionLogic sessionLogic)
        {
            throw new NotImplementedException();
        }

        public bool TryGetSessionLogics(Profile profile, out List<ISessionLogic> sessionLogics)
        {
            throw new NotImplementedException();
        }

        public bool TryDequeueSessionRemoval(out ISessionLogic sessionLogic)
        {
            throw new NotImplementedException();
        }

        public bool TryDequeueSessionAddition(out Profile profile)
        {
            throw new NotImplementedException();
        }

        public bool TryDequeueSessionSelection(out Profile profile)
        {
            throw new NotImplementedException();
        }

        public void QueueSessionSelection(Profile profile)
        {
            throw new NotImplementedException();
        }

        public Profile GetFirstPrioritizedProfile(Profile? excludedProfile = null)
        {
            throw new NotImplementedException();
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
    }
}
