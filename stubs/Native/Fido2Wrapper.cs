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

    private static LogCallback? _logCallback;

    public static void shim_fido2_set_log_callback(LogCallback callback, Fido2ShimLogLevel level)
    {
        _logCallback = callback;
        _logCallback($"FIDO2 log callback set at {level}.");
    }
}
