namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewOidcTokenAction : RenewUserAction
    {
        public RenewOidcTokenAction(string providerName)
        {
        }

        public override string Type { get; }
    }
}
