using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerOtp
    {
        /// <summary>
        /// Failures other than invalid input always map to the internal error, even for push or
        /// FIDO2. Only invalid-input failures separate additional-authentication failures from a
        /// bad OTP.
        /// </summary>
        public static string GetOtpErrorMessage(
            bool isPush,
            bool isFIDO2,
            bool isInvalidInput)
        {
            string errorMessage = DisplayMessages.InvalidOtp;

            if (!isInvalidInput)
            {
                errorMessage = DisplayMessages.InternalError;
            }
            else if (isPush || isFIDO2)
            {
                errorMessage = DisplayMessages.AdditionalAuthenticationFailed;
            }

            return errorMessage;
        }
    }
}
