namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Warns that the password expires; there is one such warning at a time.
    /// </summary>
    public class PasswordExpirationAction : UserAction
    {
        private const string FixedId = "password-expiration";

        public PasswordExpirationAction(string message, string expires) : base(FixedId, message, null)
        {
            Expires = expires;
        }

        public string Expires { get; }

        public override string Type => "passwordExpiration";
    }
}
