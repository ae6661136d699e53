namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class PasswordExpirationAction : UserAction
    {
        public PasswordExpirationAction(string message, string expires) : base(default!, message, default!)
        {
        }

        public override string Type { get; }
    }
}
