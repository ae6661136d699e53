using System.Diagnostics;
using Shared.Client.DeviceClaims.Implementations;

namespace Client.Platform;

/// <summary>
/// Device scripts ending in .sh run with /bin/sh, so they need neither an executable bit nor a
/// shebang line.
/// </summary>
public class ShellScriptExtensionHandler() : ScriptExtensionHandler(".sh")
{
    public override ProcessStartInfo CreateProcessInfo(string filePath, string args)
    {
        return new ProcessStartInfo("/bin/sh", $"\"{filePath}\" {args}");
    }
}
