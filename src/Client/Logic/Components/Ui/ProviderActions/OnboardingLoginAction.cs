using System.Threading.Tasks;
using Shared.Client.App.Interfaces;
using Shared.Service.Exceptions;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public abstract class OnboardingLoginAction : LoginAction
    {
        /// <summary>
        /// The code the user typed, or the PIN of the FIDO2 authenticator; null to start a push or
        /// FIDO2 check.
        /// </summary>
        public string? Otp { get; set; }

        /// <summary>
        /// Onboarding actions reject service responses with their own exception type instead of the
        /// base one.
        /// </summary>
        public override Task ServiceResponseAsync(IConfiguratorManager configurationManager)
        {
            throw new OnboardingProviderNotSupportedException("On-boarding with two-factor authentication is not supported");
        }
    }
}
