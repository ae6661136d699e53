namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Asks the user to sign in again so that the session's token can be renewed. Each renewal
    /// gets its own id.
    /// </summary>
    public abstract class RenewUserAction : UserAction
    {
        protected RenewUserAction() : base(Guid.NewGuid().ToString(), string.Empty, null)
        {
        }
    }
}
