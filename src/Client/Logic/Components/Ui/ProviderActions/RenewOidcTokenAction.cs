/*
 * A renewal through an OIDC provider named at construction; like each renewal, it gets a fresh
 * Guid id.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewOidcTokenAction : RenewUserAction
    {
        public RenewOidcTokenAction(string providerName)
        {
            ProviderName = providerName;
        }

        public string ProviderName { get; }

        public override string Type => "renewOidcToken";
    }
}
