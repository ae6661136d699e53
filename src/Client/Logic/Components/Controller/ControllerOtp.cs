using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerOtp
    {
        /// <summary>
        /// Non-global failures always map to the internal error, even for push or FIDO2. Only
        /// global failures separate additional-authentication failures from a bad OTP.
        /// </summary>
        public static string GetOtpErrorMessage(
            bool isPush,
            bool isFIDO2,
            bool isGlobal)
        {
            string errorMessage = DisplayMessages.InvalidOtp;

            if (!isGlobal)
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
