/*
 * Gateway messages that carry a readable and settable Version number.
 */
namespace Shared.Client.Logic.Components.ControlChannel.Interfaces;

public interface IGatewayContract
{
    int Version { get; set; }
}
