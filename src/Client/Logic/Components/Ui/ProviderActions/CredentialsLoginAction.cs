/*
 * Fills a username-and-password login from configuration instead of from the user, then submits
 * it.
 */
using System.Threading.Tasks;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class CredentialsLoginAction : AuthenticationLoginAction
    {
        public string Username { get; set; }
        public SecureBytes Password { get; set; }
        public override async Task ServiceResponseAsync(IConfiguratorManager configurationManager)
        {
            var credentials = configurationManager.GetCredentials();
            Username = credentials?.Username;
            Password = credentials?.SecurePassword?.Clone();
            // Remember-me is forced on and stored credentials are not reused.
            RememberMe = true;
            UseStoredCredentials = false;
            // Submission runs even when no credentials are configured, with Username and Password
            // left null.
            await SubmitAsync();
        }
    }
}
