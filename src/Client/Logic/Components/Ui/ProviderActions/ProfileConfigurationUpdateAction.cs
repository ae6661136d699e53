namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class ProfileConfigurationUpdateAction : UserAction
    {
        public ProfileConfigurationUpdateAction() : base(default!, default!, default!)
        {
        }

        public override string Type { get; }
    }
}
