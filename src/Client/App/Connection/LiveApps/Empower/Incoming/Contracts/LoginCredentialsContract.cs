/*
 * Credentials login data: a nullable Username and Password, plus RememberMe and
 * UseStoredCredentials flags.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class LoginCredentialsContract
    {
        public string? Username { get; set; }
        public string? Password { get; set; }
        public bool RememberMe { get; set; }
        public bool UseStoredCredentials { get; set; }
    }
}
