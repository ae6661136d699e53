/*
 * Declares a callback type with no arguments and no result, shaped like IpAddressChange.
 */
namespace Shared.Client.Logic.Components.DeviceNetwork;

public delegate void Resume();
