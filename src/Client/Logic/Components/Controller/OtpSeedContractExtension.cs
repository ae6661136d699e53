/*
 * Turns the controller's OTP initialization response into the matching seed object by its Type
 * string. Each known type takes a different subset of the response's fields.
 */
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Controller
{
    internal static class OtpSeedContractExtension
    {
        internal static UserAction.Types.Otp.IOtpSeed ToSeed(this OtpInitializationResponseContract otpInitializationResponseContract)
        {
            switch (otpInitializationResponseContract.Type)
            {
                // Matching is exact and case-sensitive. Any other value, including null, falls to
                // the default case.
                case "Secret":
                    Log.Info("New OTP Secret is received.");
                    return new SecretOtp(otpInitializationResponseContract.Secret, otpInitializationResponseContract.Barcode,
                                             otpInitializationResponseContract.OtpAuthUrl, otpInitializationResponseContract.InputType);

                case "RadiusChallenge":
                    Log.Info($"Radius Challenge received. Message: {otpInitializationResponseContract.ResponseMessage}");
                    return new RadiusChallenge(
                        otpInitializationResponseContract.ResponseMessage,
                        otpInitializationResponseContract.State,
                        otpInitializationResponseContract.Timeout,
                        otpInitializationResponseContract.InputType);

                case "Push":
                    Log.Info("Push OTP received.");
                    return new PushOtp(otpInitializationResponseContract.SendPassword, otpInitializationResponseContract.Timeout);

                case "Fido2":
                    Log.Info("FIDO2 OTP received.");
                    // Only the challenge and registration-flow flag are passed on; InputType is
                    // not used for FIDO2.
                    return new FIDO2Otp(otpInitializationResponseContract.Challenge, otpInitializationResponseContract.IsRegistrationFlow);

                default:
                    // Any unrecognized Type is treated as an already-initialized seed, and only
                    // InputType is kept.
                    Log.Info("OTP seed is already initialized for this user.");
                    return new NoSeed(otpInitializationResponseContract.InputType);
            }
        }
    }
}
