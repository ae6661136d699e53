/*
 * A renewal through a SAML provider named at construction; like each renewal, it gets a fresh Guid
 * id.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewSamlTokenAction : RenewUserAction
    {
        public RenewSamlTokenAction(string providerName)
        {
            ProviderName = providerName;
        }

        public string ProviderName { get; }

        public override string Type => "renewSamlToken";
    }
}
