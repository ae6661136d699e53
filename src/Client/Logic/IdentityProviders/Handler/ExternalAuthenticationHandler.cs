using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class ExternalAuthenticationHandler
    {
        public StatusProvider StatusProvider { get; set; }

        public Task StartAsync(object authenticationService, string url, Func<Task> doneAsync, bool isSaml, bool isRemedy, Guid? liveAppInstance)
        {
            throw new NotImplementedException();
        }

        public void OpenBrowserAndNavigate(string url, bool isSaml, bool isRemedy, Guid? liveAppInstance)
        {
            throw new NotImplementedException();
        }

        public void CleanUp()
        {
            throw new NotImplementedException();
        }
    }
}
