/*
 * Base class of the login actions. It ties submission to the processing machinery and gives
 * configuration-driven login a default that throws for unsupported providers.
 */
using System.Threading.Tasks;
using Shared.Client.App.Interfaces;
using Shared.Service.Exceptions;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public abstract class LoginAction : ProcessingAction, ILoginAction
    {
        public bool GoToLogin { get; private set; }

        /// <summary>
        /// GoToLogin is set before the submission starts and stays at that value afterwards.
        /// </summary>
        public async Task SubmitWithLinksAsync(bool goToLogin = false)
        {
            GoToLogin = goToLogin;
            await SubmitWithProcessingAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// This method is not virtual, so it always reaches whatever ServiceResponseAsync the
        /// subclass overrides.
        /// </summary>
        public Task PlapResponseAsync(IConfiguratorManager configurationManager)
        {
            return ServiceResponseAsync(configurationManager);
        }

        public virtual Task ServiceResponseAsync(IConfiguratorManager configurationManager)
        {
            throw new ProviderNotSupportedException("Identity provider is not supported");
        }

        /// <summary>
        /// Authenticating is an alias of the inherited Processing flag.
        /// </summary>
        public bool Authenticating
        {
            get => Processing;
            set => Processing = value;
        }
    }
}
