// Stand-in for the native FIDO2 shim library, which can't be had here. This machine has no
// authenticator, so the stand-in reports that none is present.
namespace Shared.FIDO2;

public static class Fido2Wrapper
{
    public delegate void LogCallback(string text);

    public enum Fido2ShimLogLevel
    {
        Level0,
        Level1,
        Level2
    }

    public enum Fido2ShimResult
    {
        Ok,
        NoDevice,
        InvalidPin,
        PinBlocked,
        IncorrectKey,
        Cancelled,
        Error
    }

    private static LogCallback? _logCallback;

    public static void shim_fido2_set_log_callback(LogCallback callback, Fido2ShimLogLevel level)
    {
        _logCallback = callback;
        _logCallback($"FIDO2 log callback set at {level}.");
    }

    /// <summary>
    /// Registers a credential (registration) or answers the challenge with one (assertion) on the
    /// first authenticator present, unlocked by the PIN when one is given; the response is the
    /// JSON the controller checks.
    /// </summary>
    public static Fido2ShimResult shim_fido2_authenticate(string challenge, bool registration, string? pin, out string? response)
    {
        response = null;
        _logCallback?.Invoke($"FIDO2 {(registration ? "registration" : "assertion")} requested: no authenticator is present.");
        return Fido2ShimResult.NoDevice;
    }
}
