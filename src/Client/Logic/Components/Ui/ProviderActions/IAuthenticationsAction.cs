namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// A login action that can use stored credentials and sign in by itself.
    /// </summary>
    public interface IAuthenticationsAction
    {
        bool RememberMe { get; set; }
        bool UseStoredCredentials { get; set; }
        bool AutoLoginOngoing { get; set; }
    }
}
