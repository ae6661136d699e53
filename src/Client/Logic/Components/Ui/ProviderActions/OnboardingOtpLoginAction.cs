using Shared.Client.Logic.Components.UserAction.Types.Otp;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// The second factor a user must give to enrol this device during sign-in, as the controller's
    /// seed asks for it: a new secret to enrol and a code from it, a code (also for a RADIUS
    /// challenge), a push to approve, or a FIDO2 authenticator.
    /// </summary>
    public class OnboardingOtpLoginAction : OnboardingLoginAction
    {
        public IOtpSeed? Seed { get; set; }

        public string? Message { get; set; }

        public string OtpType => Seed switch
        {
            SecretOtp => "Secret",
            PushOtp => "Push",
            FIDO2Otp => "Fido2",
            _ => "Code"
        };

        /// <summary>
        /// The otpauth link of a new secret, for an authenticator app to enrol.
        /// </summary>
        public string? OtpAuthUrl => (Seed as SecretOtp)?.OtpAuthUrl;
    }
}
