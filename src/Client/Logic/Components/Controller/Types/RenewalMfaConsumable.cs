/*
 * Packages a renewal message with four callbacks as an immutable consumable. They are an async
 * completion that takes the post-authentication result, a request for new credentials, a logout
 * after a failed initialization, and an async collective failover trigger. It holds no logic;
 * whoever consumes it picks which callback to invoke.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types
{
    public class RenewalMfaConsumable : IConsumable
    {
        public RenewalMfaConsumable(
            string message,
            Func<PostAuthenticationResponse, Task> doneAsync,
            Action needNewCredentials,
            Action logoutOnInitializeFailed,
            Func<Task> triggerCollectiveFailoverAsync)
        {
            Message = message;
            DoneAsync = doneAsync;
            NeedNewCredentials = needNewCredentials;
            LogoutOnInitializeFailed = logoutOnInitializeFailed;
            TriggerCollectiveFailoverAsync = triggerCollectiveFailoverAsync;
        }

        public string Message { get; }
        public Func<PostAuthenticationResponse, Task> DoneAsync { get; }
        public Action NeedNewCredentials { get; }
        public Action LogoutOnInitializeFailed { get; }
        public Func<Task> TriggerCollectiveFailoverAsync { get; }
    }
}
