namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public abstract class RenewUserAction : UserAction
    {
        protected RenewUserAction() : base(Guid.NewGuid().ToString(), string.Empty, null)
        {
        }

        public override string Type { get; }
    }
}
