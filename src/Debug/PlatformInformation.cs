/*
 * Maps the running system onto the app's own OperatingSystem enum and formats that with the
 * runtime's OS description and architecture.
 */
using System.Runtime.InteropServices;

namespace Shared.Debug;

public static class PlatformInformation
{
    public static OperatingSystem DetectOs()
    {
        // Fully qualified because Shared.Debug.OperatingSystem hides the System type here.
        if (System.OperatingSystem.IsWindows())
            return OperatingSystem.Windows;
        if (System.OperatingSystem.IsMacOS())
            return OperatingSystem.MacOs;
        if (System.OperatingSystem.IsLinux())
            return OperatingSystem.Linux;
        return OperatingSystem.Other;
    }

    public static string PrintOs()
    {
        return $"{DetectOs()} ({RuntimeInformation.OSDescription}, {RuntimeInformation.OSArchitecture})";
    }
}
