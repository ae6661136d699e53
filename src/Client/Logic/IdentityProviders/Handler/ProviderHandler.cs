/*
 * Provides the base for identity-provider handlers: it holds the provider and supplies defaults
 * that subclasses override. Subclasses must create their own enter-password and renew actions.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public abstract class ProviderHandler
    {
        internal readonly IdentityProvider Provider;
        public abstract IUserAction CreateEnterPasswordAction(string id, string message, RemedyProperties remedyProperties, string groupId);
        public abstract RenewUserAction CreateRenewAction();

        protected ProviderHandler(IdentityProvider provider)
        {
            Provider = provider;
        }

        public virtual void CleanUp()
        {
            // do nothing
        }

        /// <summary>
        /// The default performs no authentication. It awaits doneAsync and reports false, so
        /// providers without token renewal complete at once.
        /// </summary>
        public virtual async Task<bool> RenewTokenAsync(Func<Task> doneAsync, Guid? liveAppInstance = null, bool switchUser = false,
            bool autoLoginOngoing = false)
        {
            await doneAsync().ConfigureAwait(false);
            return false;
        }

        public virtual Task<bool> RenewUsingRefreshTokenOnlyAsync()
        {
            return Task.FromResult(false);
        }
    }
}
