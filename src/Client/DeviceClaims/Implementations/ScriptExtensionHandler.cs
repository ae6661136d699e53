/*
 * Base for per-extension process setup; DeviceScriptHandler indexes handlers by Extension and
 * requests ProcessStartInfo from them.
 */
using System.Diagnostics;

namespace Shared.Client.DeviceClaims.Implementations;

public abstract class ScriptExtensionHandler
{
    public readonly string Extension;

    public abstract ProcessStartInfo CreateProcessInfo(string filePath, string args);

    protected ScriptExtensionHandler(string extension)
    {
        Extension = extension;
    }
}
