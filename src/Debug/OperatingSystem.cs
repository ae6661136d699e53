/*
 * Platforms PlatformInformation.DetectOs tells apart; Other covers every remaining system.
 */
namespace Shared.Debug;

public enum OperatingSystem
{
    Windows,
    MacOs,
    Linux,
    Other
}
