/*
 * A control channel over the VPN driver link: messages go out through SendControlChannelMessage,
 * and received messages, errors and connection changes come in as events.
 */
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Vpn;

namespace Shared.Client.Logic.Components.VpnDriver.Interfaces;

public interface IVpnDriverControlChannelCommunication
{
    event ControlChannelMessageReceivedDelegate OnControlChannelMessageReceived;
    event ControlChannelErrorReceivedDelegate OnControlChannelErrorReceived;
    event ConnectionChangedDelegate OnConnectionChanged;
    bool Connected { get; }
    void SendControlChannelMessage(VpnDriverControlChannelMessageContract contract);
}
