namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewSamlTokenAction : RenewUserAction
    {
        public RenewSamlTokenAction(string providerName)
        {
        }

        public override string Type { get; }
    }
}
