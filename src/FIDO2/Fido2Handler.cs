using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;

namespace Shared.FIDO2;

/// <summary>
/// Answers the controller's FIDO2 challenge with the user's authenticator through the native shim.
/// What comes back is sent as the one-time password.
/// </summary>
public class Fido2Handler
{
    /// <summary>
    /// Waits for the authenticator (the user touches it) off the caller's thread. Failures are
    /// ErrorMessageExceptions with the text for the user.
    /// </summary>
    public async Task<string> AuthenticateAsync(FIDO2Otp seed, string? pin)
    {
        var (result, response) = await Task.Run(() =>
        {
            var shimResult = Fido2Wrapper.shim_fido2_authenticate(seed.Challenge, seed.IsRegistrationFlow, pin, out var shimResponse);
            return (shimResult, shimResponse);
        }).ConfigureAwait(false);

        Log.Info($"FIDO2 {(seed.IsRegistrationFlow ? "registration" : "assertion")}: {result}");
        return result switch
        {
            Fido2Wrapper.Fido2ShimResult.Ok when response != null => response,
            Fido2Wrapper.Fido2ShimResult.NoDevice => throw new ErrorMessageException(DisplayMessages.FIDO2UnsupportedPlatform),
            Fido2Wrapper.Fido2ShimResult.InvalidPin => throw new ErrorMessageException(DisplayMessages.FIDO2InvalidPinError),
            Fido2Wrapper.Fido2ShimResult.PinBlocked => throw new ErrorMessageException(DisplayMessages.FIDO2PinBlocked),
            Fido2Wrapper.Fido2ShimResult.IncorrectKey => throw new ErrorMessageException(DisplayMessages.FIDO2IncorrectKeyError),
            Fido2Wrapper.Fido2ShimResult.Cancelled => throw new ErrorMessageException(DisplayMessages.FIDO2UserCancelled),
            _ => throw new ErrorMessageException(DisplayMessages.FIDO2InternalError)
        };
    }
}
