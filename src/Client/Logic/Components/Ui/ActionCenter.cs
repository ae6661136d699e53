/*
 * Keeps a list of pending actions that a consumer must answer, and passes app, weblink, SAML,
 * state and message-of-the-day events on to subscribers. Actions enter through
 * RequestNewInputAsync, which waits for the action's input and then raises
 * OnPendingConsumerActionsUpdatedAsync. They leave through RemoveRequestAsync, which also drops
 * the other actions that share a group id, finishes the action and notifies subscribers unless the
 * removal is silent. Lookups by id see only actions that implement IUserAction. CleanUpAsync stops
 * the OTP tasks, empties both the list and the shortcut store, then notifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Ui
{
    /// <summary>
    /// Notification engine that will ask the consumer to take some actions. Create an action and add it here. Can be a simple notification or
    /// something that needs input and the Logic will wait for the consumer to complete the request.
    /// </summary>
    public class ActionCenter : IActionCenter, IActionCenterSession, IActionCenterConsumer, IAppLauncher
    {
        /// <summary>
        /// Raised by LaunchAsync with the uri, the source and the handled flag returned by the
        /// shortcut handler.
        /// </summary>
        public event Func<string, string, bool, Task>? OnAppShortcutLaunchedAsync;
        /// <summary>
        /// Raised after RequestNewInputAsync, after a non-silent RemoveRequestAsync and after
        /// CleanUpAsync; subscribers read the list through GetPendingConsumerActions.
        /// </summary>
        public event Func<Task>? OnPendingConsumerActionsUpdatedAsync;

        public event AppTriggeredDelegate? OnAppTriggered;
        public event AppCancelledDelegate? OnAppCancelled;
        public event WeblinkActivatedDelegate? OnSendWeblink;
        public event SamlLinkDelegate? OnSendSamlLink;
        public event SendCurrentStateDelegate? OnSendCurrentState;
        public event Func<Task>? OnAutoLoginCancelledAsync;
        public event MessageOfTheDayConfirmedDelegate? OnMessageOfTheDayConfirmed;
        

        /// <summary>
        /// Pending actions in the order they were added. A user action that has group ids and an Id
        /// already in the list is merged into the existing entry instead of being added again.
        /// </summary>
        private readonly List<IAction> _actions;
        private AppShortcutStore _appShortcutStore;
        private readonly IShortcutHandler _shortcutHandler;

        public ActionCenter(IShortcutHandler shortcutHandler)
        {
            _actions = new List<IAction>();
            _appShortcutStore = new AppShortcutStore();
            _shortcutHandler = shortcutHandler;
            // Lets weblinks activated through the shortcut handler reach OnSendWeblink
            // subscribers.
            _shortcutHandler.WeblinkActivated += SendWeblink;
        }

        public AppShortcutStore AppShortcutStore
        {
            get => _appShortcutStore;
            // Setting a new store pushes the current state to OnSendCurrentState subscribers.
            set { _appShortcutStore = value; SendCurrentState(); }
        }

        /// <summary>
        /// Clean up any resources held by this center.
        /// </summary>
        public async Task CleanUpAsync()
        {
            // Works on a snapshot so that a change to the list while a task stops cannot break the
            // enumeration; the OTP tasks are stopped one after another, in list order.
            var copy = _actions.ToList();
            foreach (var otpAction in copy.OfType<OtpAction>())
            {
                await otpAction.StopTaskAsync().ConfigureAwait(false);
            }

            // The list is cleared only after every OTP task in the snapshot has stopped.
            _actions.Clear();
            _appShortcutStore.Clear();
            await NotifyOnPendingConsumerActionsUpdatedAsync().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Launch an <see cref="AppShortcut"/> based on the <paramref name="uri"/>
        /// </summary>
        /// <param name="uri">A valid URI according to <see cref="AppShortcut"/></param>
        /// <param name="source">Who requested the launch, RPC or Portal.</param>
        public async Task LaunchAsync(string uri, string source)
        {
            Log.Info($"Launching App with URL '{uri}'");
            // The result of HandleUrl is only passed on to the launch subscribers; LaunchAsync
            // takes no other action on it.
            var handled = _shortcutHandler.HandleUrl(uri);
            await OnAppShortcutLaunchedAsync.InvokeAsync(uri, source, handled).ConfigureAwait(false);
        }

        /// <summary>
        /// App Service will call this method when app has triggered.
        /// </summary>
        /// <param name="id">The ID of the app triggered.</param>
        public void AppTriggered(string? id)
        {
            OnAppTriggered?.Invoke(id);
        }

        /// <summary>
        /// App Service will call this method when app has been cancelled.
        /// </summary>
        /// <param name="id">The ID of the app cancelled.</param>
        public async Task AppCancelledAsync(string? id)
        {
            // Subscribers learn of the cancel even when no matching action exists. After
            // deactivation a dismissable action is removed, the others stay pending, and the state
            // is resent in both cases.
            OnAppCancelled?.Invoke(id);
            var action = GetUserActionFromId(id);
            if (action != null)
            {
                await action.DeactivateAsync().ConfigureAwait(false);
                if (action.Dismissable)
                {
                    await RemoveRequestAsync(action).ConfigureAwait(false);
                }

                SendCurrentState();
            }
        }

        public void SendWeblink(string url)
        {
            OnSendWeblink?.Invoke(url);
        }
        
        public void SendSamlLink(string url, Guid? liveAppInstance)
        {
            OnSendSamlLink?.Invoke(url, liveAppInstance);
        }
        
        public async Task ActivateActionAsync(string id)
        {
            var action = GetUserActionFromId(id);
            if (action == null)
            {
                Log.Debug($"Nothing to activate '{id}'.");
                return;
            }

            await action.ActivateAsync().ConfigureAwait(false);
        }

        public async Task DeactivateActionAsync(string id)
        {
            var userAction = GetUserActionFromId(id);
            if (userAction == null)
            {
                Log.Debug($"Nothing to deactivate '{id}'.");
                return;
            }
            
            await userAction.DeactivateAsync().ConfigureAwait(false);
            
            // Only actions flagged NotSupported are removed after deactivation; the rest stay in
            // the list.
            if (userAction.NotSupported)
            {
                await RemoveRequestAsync(userAction).ConfigureAwait(false);
            }

            SendCurrentState();
        }
        
        public IUserAction? GetUserActionFromId(string? id)
        {
            // Actions that are not IUserAction are skipped. With duplicate ids, the first one in
            // list order wins, and a null id matches a user action whose Id is null.
            return _actions
                .Where(action => action is IUserAction)
                .Cast<IUserAction>()
                .FirstOrDefault(ua => ua.Id == id);
        }
        
        public List<IAction> GetPendingConsumerActions()
        {
            Log.Trace("Retrieve pending consumer actions");
            // Returns a copy, so callers can enumerate it while the center changes its own list.
            return _actions.ToList();
        }

        public async Task RequestNewInputAsync(IAction action)
        {
            // An action that is already present is not added again. In both cases the method waits
            // for the action's input and then notifies subscribers.
            if (!ActionAlreadyExist(action))
            {
                AddAction(action);
            }

            Log.Debug($"Request new input for '{action.PrintClassName()}'");
            // The caller's task completes only after WaitForUserInputAsync has completed.
            await action.WaitForUserInputAsync().ConfigureAwait(false);
            await NotifyActionUpdatedAsync(action).ConfigureAwait(false);
        }

        public async Task RemoveRequestAsync(IAction action, bool silent = false)
        {
            if (Log.IsDebugEnabled)
            {
                var silently = silent ? "silently" : "";
                Log.Debug($"RemoveRequest '{action.PrintClassName()}' {silently}");
            }

            // An unknown action returns early, so FinishAsync is not called and no notification is
            // sent.
            if (!ActionAlreadyExist(action))
            {
                Log.Debug("Action could not be found");
                return;
            }

            try
            {
                var sameGroupActions = new List<IAction>();
                // Example: removing an action with groups A and B also removes every action whose
                // groups include A or B. An action in both groups is collected twice, and the
                // second List.Remove simply returns false.
                foreach (var groupId in action.GroupIds)
                {
                    sameGroupActions.AddRange(_actions.Where(a => a.GroupIds.Contains(groupId))
                        .Distinct());
                }

                foreach (var sameGroupAction in sameGroupActions)
                {
                    _actions.Remove(sameGroupAction);
                }

                // Also removes the action itself when it has no group ids.
                _actions.Remove(action);
            }
            catch (ArgumentOutOfRangeException)
            {
                Log.Warn("Action already removed.");
                return;
            }

            // FinishAsync runs after the action has left the list, and the notification follows
            // unless silent is set.
            await action.FinishAsync().ConfigureAwait(false);
            if (!silent)
            {
                await NotifyActionUpdatedAsync(action).ConfigureAwait(false);
            }
        }

        private void AddAction(IAction action)
        {
            // Example: a user action with Id "x" and groups [1] that arrives while "x" with groups
            // [2] is pending leaves one entry with groups [2, 1]. Actions with no group ids, and
            // actions that are not IUserAction, are always appended.
            if (action is IUserAction userAction && userAction.GroupIds.Count > 0)
            {
                var existingAction = GetUserActionFromId(userAction.Id);
                if (existingAction != null)
                {
                    userAction.GroupIds.ForEach(groupId =>
                    {
                        if (!existingAction.GroupIds.Contains(groupId))
                        {
                            existingAction.GroupIds.Add(groupId);
                        }
                    });
                    return;
                }
            }
            _actions.Add(action);
        }

        private bool ActionAlreadyExist(IAction action)
        {
            // Without group ids, presence is plain Contains, which uses the action's equality.
            if (action.GroupIds.Count == 0)
            {
                return _actions.Contains(action);
            }
            var actionToCheck = _actions.Find(a => a.Equals(action));
            if (actionToCheck == null)
            {
                return false;
            }
            // With group ids, an equal action counts as present only when its GroupIds object is
            // Equal to this one's. An equal action whose groups do not compare equal is reported
            // as absent.
            return action.GroupIds.Equals(actionToCheck.GroupIds);
        }

        public void SendCurrentState()
        {
            OnSendCurrentState?.Invoke();
        }

        public async Task CancelAutoLoginAsync()
        {
            // Iterates a copy and clears the auto-login and processing flags on each
            // authentication login action before the subscribers are told.
            foreach (var action in _actions.ToList())
            {
                if (action is AuthenticationLoginAction authenticationLoginAction)
                {
                    authenticationLoginAction.AutoLoginOngoing = false;
                    authenticationLoginAction.Processing = false;
                }
            }

            await AsyncEvent.InvokeAsync(OnAutoLoginCancelledAsync).ConfigureAwait(false);
        }
        
        public async Task ConfirmMessageOfTheDayAsync(string id, bool hideMessage)
        {
            var userAction = GetUserActionFromId(id);
            // Ids that are missing or that belong to another kind of action are ignored. The
            // message is always removed, with a notification; only when hideMessage is set do
            // subscribers receive its collective and message.
            if (userAction is MessageOfTheDayAction motdAction)
            {
                await RemoveRequestAsync(motdAction).ConfigureAwait(false);

                if (hideMessage)
                {
                    OnMessageOfTheDayConfirmed?.Invoke(motdAction.Collective, motdAction.Message);
                }
            }
        }

        /// <summary>
        /// Notify that the list changed to any subscriber.
        /// </summary>
        /// <param name="action">The action.</param>
        private async Task NotifyActionUpdatedAsync(IAction? action)
        {
            // A null action skips the notification.
            if (action != null)
            {
                await NotifyOnPendingConsumerActionsUpdatedAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the updated list to an event handler.
        /// </summary>
        /// <remarks>
        /// subscribe to <see cref="OnPendingConsumerActionsUpdatedAsync"/> to get updates.
        /// </remarks>
        private async Task NotifyOnPendingConsumerActionsUpdatedAsync()
        {
            Log.Trace("[NotifyOnPendingConsumerActionsUpdated]");
            await OnPendingConsumerActionsUpdatedAsync.InvokeAsync().ConfigureAwait(false);
        }
    }
}
