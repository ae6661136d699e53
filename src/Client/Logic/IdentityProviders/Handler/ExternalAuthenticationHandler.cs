using System.Net;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Client.Service;
using Shared.Debug;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    /// <summary>
    /// Runs the browser part of an external sign-in: the local listener the provider returns to, and
    /// the sign-in page. A SAML sign-in a UI started goes to that UI (its SAML link), which shows
    /// it; otherwise the page opens in this machine's browser through the shortcut handler, and
    /// when nothing can open it there the UI gets it as the SAML link. One sign-in runs at a time.
    /// </summary>
    public class ExternalAuthenticationHandler
    {
        private readonly IShortcutHandler? _shortcutHandler;
        private AuthenticationService? _service;

        public ExternalAuthenticationHandler(IShortcutHandler? shortcutHandler = null)
        {
            _shortcutHandler = shortcutHandler;
        }

        public StatusProvider StatusProvider { get; set; }

        /// <summary>
        /// A listener that cannot start ends the attempt through doneAsync, with nothing received.
        /// </summary>
        public async Task StartAsync(object authenticationService, string url, Func<Task> doneAsync, bool isSaml, bool isRemedy, Guid? liveAppInstance)
        {
            CleanUp();
            var service = (AuthenticationService)authenticationService;
            try
            {
                service.Start(doneAsync);
            }
            catch (HttpListenerException e)
            {
                Log.Error($"The sign-in listener on {AuthenticationService.ListenerUrl} could not start: {e.Message}");
                await doneAsync().ConfigureAwait(false);
                return;
            }

            _service = service;
            OpenBrowserAndNavigate(url, isSaml, isRemedy, liveAppInstance);
        }

        public void OpenBrowserAndNavigate(string url, bool isSaml, bool isRemedy, Guid? liveAppInstance)
        {
            Log.Info($"Opening the {(isSaml ? "SAML" : "OIDC")} sign-in{(isRemedy ? " of a remedy" : "")}.");
            if (!(isSaml && liveAppInstance.HasValue) && _shortcutHandler?.HandleUrl(url) == true)
            {
                return;
            }

            if (StatusProvider?.ActionCenter is not IActionCenterSession session)
            {
                throw new ErrorMessageException(DisplayMessages.ProcessFailedToStart);
            }
            session.SendSamlLink(url, liveAppInstance);
        }

        public void CleanUp()
        {
            _service?.Dispose();
            _service = null;
        }
    }
}
