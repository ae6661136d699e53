/*
 * Keeps one VPN site's tunnel running. It picks a gateway by health and weight, resolves the
 * gateway's host, opens the tunnel through SslWrapper and reports each status change to the owning
 * ProxyVpnDevice. Incoming control packets are dispatched by subtype in HandleControlPacket: pings
 * are echoed as pongs, JSON-RPC payloads are unpacked and forwarded to the device, route lists
 * become dynamic route sets, fragments are reassembled and dispatched again, and app-health
 * reports can trigger a reconnect. SendTo works the other way: it frames a JSON-RPC string,
 * compresses it when large and splits it into fragments when its length does not fit in 16 bits.
 * Connect must succeed first, because packet handling and sending read _currentVpnGateway and
 * _tunnel.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using Shared.Debug;
using Shared.Utility.Url;
using Shared.Ssl;
using System.Net;
using Shared.Vpn;
using Shared.Client.Spa;
using System;
using System.Text.Json.Serialization;
using Shared.Utility.Version;
using Shared.Extensions;
using StreamJsonRpc;

namespace Shared.Proxy
{
    /// <summary>
    /// Built from a VpnSite. The JSON-named properties mirror that configuration, while the private
    /// fields hold connection state and fragment-reassembly state.
    /// </summary>
    public class VpnProxySite
    {
        /// <summary>
        /// Owner that receives site status, forwarded JSON-RPC text, route additions and removals,
        /// and reconnect requests.
        /// </summary>
        ProxyVpnDevice _vpnDevice;

        private const string _debugName = "VPN Proxy Site";
                
        /// <summary>
        /// Handle returned by shim_connect. Zero means no open tunnel, and Logout and CloseTunnel
        /// test for it.
        /// </summary>
        private uint _tunnel = 0;
        private VpnGateway _currentVpnGateway = null;
        /// <summary>
        /// Empty when the gateway hostname was already an IP literal; otherwise it holds the
        /// hostname, even when the lookup failed and _currentIP is empty.
        /// </summary>
        private string _currentHost = null;
        private string _currentIP = null;
        /// <summary>
        /// NAT mode read from the tunnel after a successful connect. It is cleared on failure and
        /// on close, and is passed along with each Connected or Up status.
        /// </summary>
        private string _natMode = null;
        /// <summary>
        /// Set by the first RulesInPlace message and cleared by CloseTunnel.
        /// </summary>
        bool _tunnelRulesReady = false;

        /// <summary>
        /// Control header: type byte, subtype byte, then a 16-bit big-endian payload length in
        /// bytes 2 and 3.
        /// </summary>
        private const int CTRL_MSG_HDR_SIZE = 4;
        /// <summary>
        /// One compression-type byte that opens JSON-RPC and route payloads.
        /// </summary>
        private const int CTRL_COMPRESSION_HDR_SIZE = 1;
        /// <summary>
        /// Fragment header: inner subtype, compression byte, then a 4-byte big-endian count of
        /// payload bytes still to follow after this fragment.
        /// </summary>
        private const int CTRL_FRAGMENT_HDR_SIZE = 6;
        /// <summary>
        /// 16384 bytes; SendTo uses it as the largest frame it will send over DTLS.
        /// </summary>
        private const int TLS_RECORD_SIZE = (1 << 14);
        /// <summary>
        /// 65535 - 6 = 65529, so fragment data plus the fragment header still fits the 16-bit
        /// length field.
        /// </summary>
        private const int MAX_FRAGMENT_DATA_LEN = (ushort.MaxValue - CTRL_FRAGMENT_HDR_SIZE);
        /// <summary>
        /// 65529 + 4 + 6 = 65539 bytes, the buffer size for one outgoing fragment.
        /// </summary>
        private const int MAX_PACKET_SIZE = MAX_FRAGMENT_DATA_LEN + CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE;

        // VPN control channel packets:
        // type       1 byte    type of control message
        // payload    n bytes   depends on type

        private const byte VpnTypeCtrl = 250;

        /// <summary>
        /// Subtype values, read from packet[1] of a control packet.
        /// </summary>
        private const byte VpnSubTypeReady = 0;
        private const byte VpnSubTypeStatistics = 1;
        private const byte VpnSubTypePing = 2;
        private const byte VpnSubTypePong = 3;
        private const byte VpnSubTypeRulesInPlace = 4;
        private const byte VpnSubTypeRoutes = 5;
        private const byte VpnSubTypeIpStates = 6;
        private const byte VpnSubTypeJsonRpc = 7;
        private const byte VpnSubTypeFragment = 8;
        private const byte VpnSubTypeAppHealth = 9;
        private const byte VpnSubTypeExcludedRoutes = 10;

        /// <summary>
        /// Values of the compression byte. Only ZlibCompression is unpacked on receive and tried on
        /// send.
        /// </summary>
        private const byte Uncompressed = 0;
        private const byte ZlibCompression = 2;

        /// <summary>
        /// Address-family byte of a route entry: 4 is followed by 4 address bytes, 6 by 16.
        /// </summary>
        private const byte IpRouteInet4 = 4;
        private const byte IpRouteInet6 = 6;

        // End of VPN defines.

        byte[] fragmentPacket = null;
        /// <summary>
        /// Reassembly state. fragmentPacketPos counts payload bytes received so far, and 0 means no
        /// reassembly is in progress. fragmentTotalLength is the expected payload size, and
        /// fragmentSubtype and fragmentCompression come from the first fragment; every later
        /// fragment must match them.
        /// </summary>
        uint fragmentPacketPos = 0;
        uint fragmentTotalLength = 0;
        byte fragmentSubtype = 0;
        byte fragmentCompression = 0;

        /// <summary>
        /// Replaced as a whole by UpdateDynamicRoutes whenever a route list arrives.
        /// </summary>
        private List<string> _dynamicRoutes;
        public List<string> DynamicRoutes => _dynamicRoutes;
        private List<string> _dynamicExcludedRoutes;
        public List<string> DynamicExcludedRoutes => _dynamicExcludedRoutes;

        // This is what JSON filed to create this site, new fields can be added here, thus
        // would make them available to filters
        [JsonPropertyName("Name")]
        public string Name { get; set; }
        /// <summary>
        /// Left out of serialized JSON when null. When null, IPv4 entries in route messages are
        /// also skipped.
        /// </summary>
        [JsonPropertyName("Ip4")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string Ip4 { get; set; }
        [JsonPropertyName("Ip6")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string Ip6 { get; set; }
        /// <summary>
        /// Static routes. UpdateDynamicRoutes calls Exists on this list, so it must be non-null
        /// when route messages arrive.
        /// </summary>
        [JsonPropertyName("Routes")]
        public List<string> Routes { get; set; }
        /// <summary>
        /// Read by PickGateway and CheckAppHealth. It must be non-empty for Connect, because Min
        /// throws on an empty sequence.
        /// </summary>
        [JsonPropertyName("Gateways")]
        public List<VpnGateway> Gateways { get; set; }
        [JsonPropertyName("ExcludedRoutes")]
        public List<string> ExcludedRoutes { get; set; }
        [JsonPropertyName("SpaConfigWithMode")]
        public SpaConfigWithMode SpaConfigWithMode { get; set; }
        /// <summary>
        /// When false, Routes and ExcludedRoutes control messages are ignored.
        /// </summary>
        [JsonPropertyName("EntitlementBasedRouting")]
        public bool EntitlementBasedRouting { get; set; }
        [JsonPropertyName("ConnectionBrokers")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string ? ConnectionBrokers { get; set; }

        /// <summary>
        /// Passed to the device's route add and remove calls. The constructor sets it to -1, so the
        /// caller must assign the real id.
        /// </summary>
        [JsonPropertyName("ProxySiteId")]
        public long ProxySiteId { get; set; }

        /// <summary>
        /// Takes configuration values from the site and starts with empty dynamic route lists.
        /// </summary>
        public VpnProxySite(VpnSite site, ProxyVpnDevice vpnDevice)
        {
            _vpnDevice = vpnDevice;
            _dynamicRoutes = new List<string>();
            _dynamicExcludedRoutes = new List<string>();
            Name = site.Name;
            Ip4 = site.Ip4;
            Ip6 = site.Ip6;
            Routes = site.Routes;
            Gateways = site.Gateways;
            ExcludedRoutes = site.ExcludedRoutes;
            SpaConfigWithMode = site.SpaConfigWithMode;
            EntitlementBasedRouting = site.EntitlementBasedRouting;
            ConnectionBrokers = site.ConnectionBrokers;
            ProxySiteId = -1;
        }

        public uint Tunnel => _tunnel;

        /// <summary>
        /// An IP literal is returned unchanged. A hostname is resolved, and one resolved address is
        /// returned. Socket and IO failures are logged and give an empty string.
        /// </summary>
        private string Lookup(string host)
        {
            // first just verify it is not an IP address
            if (IPAddress.TryParse(host, out var ignore))
                return host;

            try
            {
                Shared.Utility.Url.DNSLookup.Resolve(host, 10, out IPHostEntry hostInfo);

                // for now, just return a random address
                var rnd = new Random();
                // Chooses a random index from 0 to Length-1, so a single-address result always
                // returns that address.
                return hostInfo.AddressList[rnd.Next(0, hostInfo.AddressList.Length)].ToString();
            }
            catch (SocketException e)
            {
                SslWrapper.shim_log_device("lookup of " + host + " failed: " + e.Message);
            }
            catch (AggregateException e)
            {
                // Handle marks only SocketException inner errors as handled; any other inner
                // exception makes Handle throw again.
                e.Handle(ee =>
                {
                    if (ee is SocketException)
                    {
                        SslWrapper.shim_log_device("lookup of " + host + " failed: " + ee.Message);
                        return true;
                    }

                    return false;
                });
            }
            catch (IOException e)
            {
                SslWrapper.shim_log_device("lookup of " + host + " failed: " + e.Message);
            }

            return "";
        }

        /// <summary>
        /// Selection order: a weighted random choice among gateways not marked dead in the last 30
        /// seconds whose unhealthy-app count equals the lowest; then the first gateway never marked
        /// dead; then, if the lowest unhealthy count is 0, the gateway with the earliest DeadAt,
        /// otherwise the one with the fewest unhealthy apps.
        /// </summary>
        private VpnGateway PickGateway()
        {
            // first find the gateway with the least amount of unhealthy apps
            var unhealthiest = Gateways.Min(gw => gw.AppsUnhealthy);

            // count all weigths from the gateways that are healthier 
            var weightTotal = 0;
            foreach (var gw in Gateways)
            {
                // DeadAt equal to MinValue counts as long ago, so gateways never marked dead
                // qualify. Because unhealthiest is the minimum, <= only passes gateways tied at
                // that minimum.
                if (DateTime.Now.Subtract(gw.DeadAt).TotalSeconds >= 30 && gw.AppsUnhealthy <= unhealthiest)
                    weightTotal += gw.Weight;
            }

            // if it has a weight, if not, skip respecting the weights
            if (weightTotal > 0)
            {
                // Example: eligible weights 1 and 3 give a total of 4 and val from 0 to 3. The
                // running sum 1 exceeds val only when val is 0, so the first gateway wins 1 time
                // in 4 and the second 3 times in 4.
                var val = new Random().Next(0, weightTotal);

                // Rescans with the same filter and in the same order, so the running sum maps val
                // onto exactly one eligible gateway.
                weightTotal = 0;
                foreach (var gw in Gateways)
                {
                    if (DateTime.Now.Subtract(gw.DeadAt).TotalSeconds >= 30 && gw.AppsUnhealthy <= unhealthiest)
                    {
                        weightTotal += gw.Weight;
                        if (weightTotal > val)
                            return gw;
                    }
                }
            }

            // if all gateways has the weight zero, then it will end up here  
            // pick the first in the list that has DeadAt set to MinValue
            foreach (var gw in Gateways)  
            {
                // Reached when no eligible gateway has a positive weight.
                if (gw.DeadAt == DateTime.MinValue)
                    return gw;
            }

            // if all has been tried and all gateways are dead, then choose the one that died first

            VpnGateway res;
            // In both Aggregate calls a strict > keeps the earlier gateway on ties.
            if ( unhealthiest == 0 )
            { 
                // if none has problems, then chose the one with the longest time
                res = Gateways.Aggregate(
                    (VpnGateway) null,
                    (best, next) => best == null || best.DeadAt > next.DeadAt ? next : best,
                    best => best);
            } else
            {
                // if all have problems, then chose the one with the least amount of problems 
                res = Gateways.Aggregate(
                    (VpnGateway) null,
                    (best, next) => best == null || best.AppsUnhealthy > next.AppsUnhealthy ? next : best,
                    best => best);
            }

            return res;
        }

        /// <summary>
        /// Marks the chosen gateway dead at the current time on failure, which keeps it out of the
        /// weighted pick for 30 seconds. Reports Down or Connected to the device and returns the
        /// driver's error code.
        /// </summary>
        public VpnErrorCode Connect(string p12, string ca)
        {
            _currentVpnGateway = PickGateway();

            // reset the application health state 
            _currentVpnGateway.AppsTotal = 0;
            _currentVpnGateway.AppsUnhealthy = 0;
            _currentVpnGateway.AppsHealthTime = DateTime.MinValue;
            _currentVpnGateway.DeadAt = DateTime.MinValue;

            // A literal address comes back unchanged, leaving _currentHost empty. A resolved or
            // failed lookup keeps the hostname in _currentHost, and a failure leaves _currentIP
            // empty.
            _currentIP = Lookup(_currentVpnGateway.Hostname);
            if (_currentIP != _currentVpnGateway.Hostname)
                _currentHost = _currentVpnGateway.Hostname;
            else
                _currentHost = "";

            Log.Info(LogExtensions.CreateCallerLog(_debugName,
                $"Connecting to Site '{Name}' using {_currentHost}:{_currentVpnGateway.Port} ({_currentIP}) with {_currentVpnGateway.Protocol}."));
            _natMode = null;

            // The protocol string sets the DTLS and QUIC flags. Any other value leaves both false.
            // The SPA arguments are null when SpaConfigWithMode is null.
            _tunnel = SslWrapper.shim_connect(Name,
                                              _currentHost,
                                              _currentIP,
                                              _currentVpnGateway.Port,
                                              30,
                                              true,
                                              _currentVpnGateway.Protocol.Equals("dtls"),
                                              _currentVpnGateway.Protocol.Equals("quic"),
                                              p12,
                                              ca,
                                              SpaConfigWithMode?.Mode.ToLower(),
                                              SpaConfigWithMode?.Name,
                                              SpaConfigWithMode?.Key,
                                              null,
                                              ApplicationVersion.Current().Version,
                                              ConnectionBrokers,
                                              out VpnDriverError error);

            // A nonzero handle together with an error is treated as a failure, and that handle is
            // released.
            if (_tunnel == 0 || error.VpnErrorCode != VpnErrorCode.None)
            {
                _currentVpnGateway.DeadAt = DateTime.Now;
                _natMode = null;
                _vpnDevice.SetSiteStatus(Name, null, null, null, VpnSiteStatus.Down, error.VpnErrorCode, null);
                Log.Info(LogExtensions.CreateCallerLog(_debugName, $"Connection to {_currentHost} ({_currentIP}) failed: {error.ToLogString()}"));
                if (_tunnel != 0)
                {
                    SslWrapper.shim_disconnect(_tunnel);
                    _tunnel = 0;
                }
            }
            else
            {
                // hand off the SPA 'nat_mode' back to the other side.
                _natMode = SslWrapper.shim_get_nat_mode(_tunnel);
                // The status carries the gateway id, host and IP kept from the steps above.
                _vpnDevice.SetSiteStatus(Name, _currentVpnGateway.Id, _currentHost, _currentIP, VpnSiteStatus.Connected, VpnErrorCode.None, _natMode);
                Log.Info(LogExtensions.CreateCallerLog(_debugName, $"Connection opened with {_currentHost} ({_currentIP})"));
            }

            return error.VpnErrorCode;
        }

        /// <summary>
        /// Only logs. The tunnel stays open, and CloseTunnel is what releases it.
        /// </summary>
        public void Logout()
        {
            if (_tunnel != 0)
            {
                Log.Info(LogExtensions.CreateCallerLog(_debugName, "Logging out from Site '" + Name + "'"));
                // hang on to the tunnel so things can drain out until a new one
                // shows up.
            }
        }

        /// <summary>
        /// With sendStatus set, Down is reported even when no tunnel is open. The rules flag is
        /// always reset.
        /// </summary>
        public void CloseTunnel(bool sendStatus = true)
        {
            if ( sendStatus)
            {
                _natMode = null;
                _vpnDevice.SetSiteStatus(Name, null, null, null, VpnSiteStatus.Down, VpnErrorCode.None, null);
            }
            _tunnelRulesReady = false;
            if (_tunnel == 0) return;

            Log.Info(LogExtensions.CreateCallerLog(_debugName, "Closing VpnTunnel from Site '" + Name + "'"));
            // _tunnel is zeroed before the handle is released, so later calls return at the zero
            // check.
            uint torelease = _tunnel;
            _tunnel = 0;
            SslWrapper.shim_disconnect(torelease);
            _natMode = null;
        }

        private static bool IsIP4Routeable(byte[] addr)
        {
            // remove the most obvious broken addresses
            if (addr[0] == 0x00)
                return false;
            if (addr[0] == 0x7f)
                return false;
            if (addr[0] == 0xff && addr[1] == 0xff && addr[2] == 0xff && addr[3] == 0xff)
                return false;
            // Example: 230 is 0xE6, and masked with 0xF0 it gives 0xE0, so it is rejected; 240 is
            // 0xF0 and passes.
            if ((addr[0] & 0xf0) == 0xe0)
                return false; // multicast
            if (addr[0] == 0xa9 && addr[1] == 0xfe)
                return false;

            return true;
        }

        /// <summary>
        /// Rejects ff00::/8, fe80::/10, fec0::/10, the all-zero address and ::1.
        /// </summary>
        private static bool IsIP6Routeable(byte[] addr)
        {
            if (addr[0] == 0xff)
                return false; // multicast
            if (addr[0] == 0xfe && (addr[1] & 0xc0) == 0x80)
                return false; // link-local
            if (addr[0] == 0xfe && (addr[1] & 0xc0) == 0xc0)
                return false; // site-local
            // i ends at the index of the first nonzero byte, or at 16 when every byte is zero.
            var i = 0;
            while (i < 16)
            {
                if (addr[i] != 0)
                    break; // at least one non-zero so not relevant
                i++;
            }
            // Example: ::1 stops at i=15 with addr[15]=1 and is rejected; ::2 also stops at i=15
            // but passes.
            if (i == 16 || (i == 15 && addr[15] == 1))
                return false; // make sure it isnt :0:0... or :0:0:...1

            return true;
        }

        /// <summary>
        /// len is the number of valid bytes in packet, and the payload starts at index 4. Every
        /// subtype except AppHealth returns from inside the switch; AppHealth falls through to the
        /// health code at the end.
        /// </summary>
        public void HandleControlPacket(byte[] packet, int len, bool checkHeader = false)
        {
            if (len < CTRL_MSG_HDR_SIZE) return; // packet too short (only header). Should dump the connection?

            int datalen;

            // the header length is only verified when asked for
            if (checkHeader)
            {
                // Big-endian length: bytes 0x01 0x02 give 258, so len must be 262.
                datalen = packet[2] * 256 + packet[3];
                if (CTRL_MSG_HDR_SIZE + datalen != len)
                {
                    Log.Info(LogExtensions.CreateCallerLog(_debugName, "Invalid control packet."));
                    return;
                }
            }
            else
                datalen = len - CTRL_MSG_HDR_SIZE;

            switch (packet[1])
            {
                case VpnSubTypeReady:
                    {
                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, "READY"));

                        // Needs _currentVpnGateway, so it assumes Connect has run.
                        _vpnDevice.SetSiteStatus(Name, _currentVpnGateway.Id, _currentHost, _currentIP, VpnSiteStatus.Up, VpnErrorCode.None, _natMode);

                        return;
                    }

                case VpnSubTypePing:
                    {
                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, "PING"));
                        // The packet is echoed in place with only the subtype changed to Pong, so
                        // the caller's buffer is modified.
                        packet[1] = VpnSubTypePong;
                        SslWrapper.shim_write(_tunnel, packet, len);
                        // response to controller requiring keepalive for tunnel
                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, "Sent PONG back"));

                        return;
                    }

                case VpnSubTypePong:
                    {
                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, "PONG"));

                        return;
                    }

                case VpnSubTypeRulesInPlace:
                    {
                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, "RULES"));

                        // only notify upwards on first received
                        if (!_tunnelRulesReady)
                            _tunnelRulesReady = true;
                        return;
                    }

                // Accepted and ignored; Statistics and unknown subtypes also end at the default
                // case.
                case VpnSubTypeIpStates:
                    return;

                case VpnSubTypeJsonRpc:
                    {
                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, "JSONRPC"));

                        // Needs the compression byte plus at least one payload byte.
                        if (datalen < 2)
                        {
                            Log.Debug(LogExtensions.CreateCallerLog(_debugName, "Empty JSONRPC Packet."));
                            return;
                        }
                        var compression = packet[4];
                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, $"Compression '{compression}'"));
                        var input = packet;
                        var inputPos = CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE;
                        // Removes the compression byte from the payload length.
                        datalen = datalen - 1;
                        byte[] decompressed;
                        switch (compression)
                        {
                            case Uncompressed:
                                break;

                            case ZlibCompression:
                                {
                                    Log.Debug(LogExtensions.CreateCallerLog(_debugName, $"Got compressed SendTo"));
                                    // The output buffer is 64 times the compressed size: 100
                                    // compressed bytes get 6400 bytes. shim_unpack's return value
                                    // becomes the new length, and a negative value means failure.
                                    decompressed = new byte[datalen * 64];
                                    // supposedly decompression is never more than 1032x, so 64x should be safe
                                    datalen = SslWrapper.shim_unpack(compression, input, inputPos, datalen, decompressed, decompressed.Length);
                                    if (datalen < 0)
                                    {
                                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, $"Failed to unpack SendTo"));
                                        return;
                                    }
                                    input = decompressed;
                                    inputPos = 0;
                                    break;
                                }

                            default:
                                {
                                    Log.Debug(LogExtensions.CreateCallerLog(_debugName, "Unsupported compression type"));
                                    return;
                                }
                        }
                        // The payload is decoded as UTF-8 and handed to the device together with
                        // the site name.
                        _vpnDevice.SendTo(Name, Encoding.UTF8.GetString(input, inputPos, datalen));
                        return;
                    }

                case VpnSubTypeRoutes:
                case VpnSubTypeExcludedRoutes:
                    {
                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, "ROUTES"));

                        if (!EntitlementBasedRouting)
                            return;

                        // An empty payload is read as an uncompressed empty list. The loop below
                        // then never runs, so UpdateDynamicRoutes removes every stored route of
                        // that kind.
                        var compression = datalen > 0 ? packet[4] : Uncompressed;
                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, $"Compression '{compression}'"));
                        var input = packet;
                        var inputPos = CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE;
                        var datalenNocompression = datalen > 0 ? datalen - 1 : 0;
                        byte[] decompressed;
                        switch (compression)
                        {
                            case Uncompressed:
                                break;

                            case ZlibCompression:
                                {
                                    Log.Debug(LogExtensions.CreateCallerLog(_debugName, "Got compressed routes"));
                                    decompressed = new byte[datalenNocompression * 64];
                                    // supposedly decompression is never more than 1032x, so 64x should be safe
                                    datalenNocompression = SslWrapper.shim_unpack(compression, input, inputPos, datalenNocompression, decompressed, decompressed.Length);
                                    if (datalenNocompression < 0)
                                    {
                                        Log.Debug(LogExtensions.CreateCallerLog(_debugName, "Failed to unpack routes"));
                                        return;
                                    }
                                    input = decompressed;
                                    inputPos = 0;
                                    break;
                                }

                            default:
                                {
                                    Log.Debug(LogExtensions.CreateCallerLog(_debugName, "Unsupported compression type"));
                                    return;
                                }
                        }

                        var routes = new List<string>();
                        var end = (datalenNocompression + inputPos);
                        while (inputPos < end)
                        {
                            // A truncated entry stops parsing, but routes already collected are
                            // still applied.
                            if (inputPos + 2 > end)
                            {
                                Log.Debug(LogExtensions.CreateCallerLog(_debugName, $"Short route data in ROUTES message, {inputPos}/{end}"));
                                break;
                            }
                            var aftype = input[inputPos];
                            var mask = input[inputPos + 1];
                            inputPos = inputPos + 2;

                            string newroute = null;
                            // Mask 0, an address that fails IsIP4Routeable, or a null Ip4 skips
                            // the route but still advances past its 4 bytes.
                            if (aftype == IpRouteInet4 && mask < 33)
                            {
                                if (inputPos + 4 > end)
                                {
                                    Log.Debug(LogExtensions.CreateCallerLog(_debugName, $"Short IPv4 route data in ROUTES message, {inputPos}/{end}"));
                                    break;
                                }
                                var addr = new byte[4];
                                Array.Copy(input, inputPos, addr, 0, 4);
                                // Skip invalid or disabled these ip4 ranges, and if ipv4 is not enabled on site
                                if (Ip4 != null && mask > 0 && IsIP4Routeable(addr))
                                {
                                    var ipaddr = new IPAddress(addr);
                                    newroute = ipaddr.ToString() + "/" + mask.ToString();
                                }
                                inputPos += 4;
                            }
                            else if (aftype == IpRouteInet6 && mask < 129)
                            {
                                if (inputPos + 16 > end)
                                {
                                    Log.Debug(LogExtensions.CreateCallerLog(_debugName, $"Short IPv6 route data in ROUTES message, {inputPos}/{end}"));
                                    break;
                                }
                                var addr = new byte[16];
                                Array.Copy(input, inputPos, addr, 0, 16);
                                // Skip invalid or disabled ip6 ranges, and if ipv6 is not enabled on site
                                if (Ip6 != null && mask > 0 && IsIP6Routeable(addr))
                                {
                                    var ipaddr = new IPAddress(addr);
                                    newroute = ipaddr.ToString() + "/" + mask.ToString();
                                }
                                inputPos = inputPos + 16;
                            }
                            else
                            {
                                Log.Debug(LogExtensions.CreateCallerLog(_debugName, "Got illegal address family"));
                                break;
                            }
                            // Duplicates are dropped by string comparison.
                            if (newroute != null && !routes.Exists(x => x.Equals(newroute)))
                            {
                                routes.Add(newroute);
                                Log.Debug("Got dynamic route: " + newroute);
                            }
                        }

                        // For a reassembled fragment, packet is the rebuilt buffer, so packet[1]
                        // is the inner subtype.
                        UpdateDynamicRoutes(routes, packet[1] == VpnSubTypeExcludedRoutes);
                        return;
                    }

                // Layout: [4] inner subtype, [5] compression, [6..9] remaining bytes after this
                // fragment, data from [10]. Any error drops the whole reassembly. Example: a
                // 70000-byte payload arrives as 65529 bytes with rest 4471, then 4471 bytes with
                // rest 0.
                case VpnSubTypeFragment:
                    {
                        // Needs at least one data byte after the 6-byte fragment header.
                        if (datalen <= CTRL_FRAGMENT_HDR_SIZE)
                        {
                            Log.Debug(LogExtensions.CreateCallerLog(_debugName, "Too short fragment"));
                            fragmentPacketPos = 0;
                            fragmentPacket = null;
                            return;
                        }

                        var fragmentLength = GetUInt32(packet, CTRL_MSG_HDR_SIZE + 2);
                        var curPartLen = (uint)(datalen - CTRL_FRAGMENT_HDR_SIZE);
                        if (fragmentPacketPos == 0)
                        {
                            // For the first fragment, the total is the remaining count plus this
                            // part.
                            var totalLength = (ulong)fragmentLength + curPartLen;
                            // The cap keeps the total plus the 5 header bytes within int, because
                            // the total is later cast to int for the buffer and the dispatch
                            // length.
                            if (totalLength > (ulong)(int.MaxValue - CTRL_MSG_HDR_SIZE - CTRL_COMPRESSION_HDR_SIZE))
                            {
                                Log.Debug(LogExtensions.CreateCallerLog(_debugName, "Invalid fragment length"));
                                fragmentPacketPos = 0;
                                fragmentPacket = null;
                                return;
                            }
                            fragmentSubtype = packet[CTRL_MSG_HDR_SIZE + 0];
                            fragmentCompression = packet[CTRL_MSG_HDR_SIZE + 1];
                            fragmentTotalLength = (uint)totalLength;
                            // the buffer grows with the data actually received
                            fragmentPacket = new byte[CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + curPartLen];
                        }
                        else
                        {
                            // The bytes still expected must equal this fragment's remaining count
                            // plus its part. In the example, 70000 - 65529 = 4471 = 0 + 4471.
                            if (packet[CTRL_MSG_HDR_SIZE + 0] != fragmentSubtype
                                || packet[CTRL_MSG_HDR_SIZE + 1] != fragmentCompression
                                || (ulong)(fragmentTotalLength - fragmentPacketPos) != ((ulong)fragmentLength + curPartLen))
                            {
                                Log.Debug(LogExtensions.CreateCallerLog(_debugName, "Out of order fragment"));
                                fragmentPacketPos = 0;
                                fragmentPacket = null;
                                return;
                            }
                        }

                        var neededLength = (long)CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + fragmentPacketPos + curPartLen;
                        if (fragmentPacket.Length < neededLength)
                        {
                            var fullLength = (long)CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + fragmentTotalLength;
                            // Grows to at least the needed size, doubling where possible, but
                            // never beyond the full size. Example: 65534 with 70005 needed doubles
                            // to 131068 and is capped at 70005.
                            Array.Resize(ref fragmentPacket, (int)Math.Min(fullLength, Math.Max(neededLength, 2L * fragmentPacket.Length)));
                        }

                        Array.Copy(packet, CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE, fragmentPacket, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + fragmentPacketPos, curPartLen);
                        fragmentPacketPos += curPartLen;
                        if (fragmentPacketPos != fragmentTotalLength)
                        {
                            return;
                        }
                        // The length bytes are zeroed because the reassembled size can exceed 16
                        // bits, which is why the packet is dispatched again with checkHeader
                        // false.
                        fragmentPacket[0] = VpnTypeCtrl;
                        fragmentPacket[1] = fragmentSubtype;
                        fragmentPacket[2] = (fragmentPacket[3] = 0);
                        fragmentPacket[4] = fragmentCompression;

                        HandleControlPacket(fragmentPacket, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + (int)fragmentTotalLength, checkHeader: false);
                        // Reassembly state is cleared only after the nested dispatch returns.
                        fragmentPacketPos = 0;
                        fragmentPacket = null;

                        return;
                    }

                case VpnSubTypeAppHealth:
                    break;

                default:
                    return;
            }

            // if more than one gateway, react on application health
            if( Gateways.Count > 1 )
                {
                // Byte 4 is not read. Bytes 5 to 8 hold the total app count and bytes 9 to 12 the
                // unhealthy count, both big-endian.
                if (datalen == 9)
                {
                    _currentVpnGateway.AppsTotal = GetUInt32(packet, 5);
                    _currentVpnGateway.AppsUnhealthy = GetUInt32(packet, 9);
                    _currentVpnGateway.AppsHealthTime = DateTime.Now;

                    Log.Info(LogExtensions.CreateCallerLog(_debugName, $"[{_currentVpnGateway.Id}] Got AppHealth {_currentVpnGateway.AppsUnhealthy}/{_currentVpnGateway.AppsTotal}"));

                    // A false result asks the device to reconnect this site.
                    if (!CheckAppHealth()) 
                        _vpnDevice.ReconnectSite(this);
                } else
                    Log.Warn(LogExtensions.CreateCallerLog(_debugName, "Bad apphealth message"));
            }

        }

        /// <summary>
        /// Returns false when any gateway not marked dead in the last 2 minutes reports fewer
        /// unhealthy apps than the current gateway. Example: current 3, another gateway 1 and never
        /// dead gives false. The current gateway never beats itself.
        /// </summary>
        public bool CheckAppHealth()
        {
            // start by resetting the health state for all gateways that haven't reported the health state in 10 mins.
            var checkpoint = DateTime.Now;
            foreach (var gw in Gateways)
            {
                // Only gateways that have reported are reset, once their report is older than 600
                // seconds.
                if (gw.AppsHealthTime > DateTime.MinValue && checkpoint.Subtract(gw.AppsHealthTime).TotalSeconds > 10 * 60)
                {
                    Log.Info(LogExtensions.CreateCallerLog(_debugName, "Reset AppHealth for gateway with id '" + gw.Id + "'"));
                    gw.AppsTotal = 0;
                    gw.AppsUnhealthy = 0;
                    gw.AppsHealthTime = DateTime.MinValue;
                }
            }

            // then react if there is any app stats worse than the current gatway retry over
            foreach (var gw in Gateways)
            {
                if (checkpoint.Subtract(gw.DeadAt).TotalSeconds > 2 * 60 && gw.AppsUnhealthy < _currentVpnGateway.AppsUnhealthy)
                {
                    Log.Warn(LogExtensions.CreateCallerLog(_debugName, "Unhealthy gateway detected"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Big-endian: bytes 00 00 01 02 give 258. Needs four bytes from pos.
        /// </summary>
        private uint GetUInt32(byte[] bytes, int pos)
        {
            return ((uint)bytes[pos] << 24) + ((uint)bytes[pos + 1] << 16) + ((uint)bytes[pos + 2] << 8) + bytes[pos + 3];
        }

        /// <summary>
        /// Example: stored {A, B} and new {B, C} remove A and add C, unless C is already in the
        /// static Routes. The stored list then becomes {B, C}.
        /// </summary>
        private void UpdateDynamicRoutes(List<string> routes, bool excluded ) 
        {
            var existingRoutes = excluded ? _dynamicExcludedRoutes : _dynamicRoutes;
            foreach (var route in existingRoutes)
            {
                if (!routes.Exists(x => x.Equals(route)))
                {
                    Log.Debug(LogExtensions.CreateCallerLog(_debugName, $"Route '{route}' was removed, removing from SdpProxy"));
                    if ( excluded )
                        _vpnDevice.RemoveSiteExcludedRoute(ProxySiteId, route);
                    else
                        _vpnDevice.RemoveSiteRoute(ProxySiteId, route);
                }
            }
            foreach (var route in routes)
            {
                if (!existingRoutes.Exists(x => x.Equals(route)) && !Routes.Exists(x => x.Equals(route)))
                {
                    Log.Debug(LogExtensions.CreateCallerLog(_debugName, $"Route '{route}' was added, updating in SdpProxy"));
                    if ( excluded )
                        _vpnDevice.AddSiteExcludedRoute(ProxySiteId, route);
                    else
                        _vpnDevice.AddSiteRoute(ProxySiteId, route);
                }
            }
            if (excluded)
                _dynamicExcludedRoutes = routes;
            else
                _dynamicRoutes = routes;
        }

        /// <summary>
        /// Frames msg as a JSON-RPC control message. Returns true only when every byte reaches
        /// shim_write, and false when DTLS would exceed the record size or any write is short.
        /// </summary>
        public bool SendTo(string msg)
        {
            var msgData = Encoding.UTF8.GetBytes(msg);
            var msgLength = msgData.Length;
            // data[0]=250, data[1]=7, data[2..3]=msglength, data[4]=compression flag, payload
            var data = new byte[CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + msgLength];

            data[0] = VpnTypeCtrl;
            data[1] = VpnSubTypeJsonRpc;
            data[4] = Uncompressed;
            System.Buffer.BlockCopy(msgData, 0, data, 5, msgLength);

            // shim_pack writes after the compression byte with a capacity equal to the original
            // size. A positive result replaces the length and sets the flag; otherwise the
            // uncompressed copy is sent.
            if (msgLength > 100)
            {
                var compressedMsgLength = SslWrapper.shim_pack(ZlibCompression, msgData, msgLength, data, CTRL_MSG_HDR_SIZE + 1, msgLength);
                if (compressedMsgLength > 0)
                {
                    msgLength = compressedMsgLength;
                    data[CTRL_MSG_HDR_SIZE] = ZlibCompression;
                }
            }

            // The length now includes the compression byte.
            msgLength = msgLength + CTRL_COMPRESSION_HDR_SIZE;

            // Checked before any write. Example: 20000 bytes that do not compress give 20005 >
            // 16384, so nothing is sent.
            if (msgLength + CTRL_MSG_HDR_SIZE > TLS_RECORD_SIZE && _currentVpnGateway.Protocol.Equals("dtls"))
            {
                Log.Debug(LogExtensions.CreateCallerLog(_debugName, $"Packet size too large for DTLS: {msgLength + CTRL_MSG_HDR_SIZE}"));
                return false;
            }

            if (msgLength > UInt16.MaxValue)
            {
                // split this packet
                var ret = true;
                var pos = 0;

                // The compression byte is removed from the length and repeated in byte 5 of every
                // fragment instead.
                msgLength = msgLength - CTRL_COMPRESSION_HDR_SIZE;
                // data[0]=250, data[1]=7, data[2..3]=msglength, data[4]=compression flag, payload
                var splitPacket = new byte[MAX_PACKET_SIZE];
                while (pos < msgLength)
                {
                    splitPacket[0] = VpnTypeCtrl;
                    splitPacket[1] = VpnSubTypeFragment;
                    var splitLength = msgLength - pos;
                    if (splitLength > MAX_FRAGMENT_DATA_LEN)
                        splitLength = MAX_FRAGMENT_DATA_LEN; // as many bytes as fit in one fragment
                    // The length counts data plus the 6-byte fragment header, at most 65535.
                    // Example: 70000 payload bytes give 65529 bytes with rest 4471, then 4471
                    // bytes with rest 0.
                    splitPacket[2] = (byte)((splitLength + CTRL_FRAGMENT_HDR_SIZE) / 256);
                    splitPacket[3] = (byte)((splitLength + CTRL_FRAGMENT_HDR_SIZE) % 256);
                    // fragmented packet content
                    splitPacket[4] = VpnSubTypeJsonRpc;
                    splitPacket[5] = data[CTRL_MSG_HDR_SIZE];
                    var rest = msgLength - pos - splitLength;
                    splitPacket[6] = (byte)((rest >> 24) & 0xff);
                    splitPacket[7] = (byte)((rest >> 16) & 0xff);
                    splitPacket[8] = (byte)((rest >> 8) & 0xff);
                    splitPacket[9] = (byte)(rest & 0xff);
                    System.Array.Copy(data, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + pos, splitPacket, CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE, splitLength);
                    var written = SslWrapper.shim_write(_tunnel, splitPacket, CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE + splitLength);

                    // Stops at the first short write without sending the remaining fragments.
                    if (written != (CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE + splitLength))
                    {
                        ret = false;
                        break;
                    }

                    pos += splitLength;
                }
                return ret;
            }
            else
            {
                // data[0]=250, data[1]=7, data[2..3]=msglength, data[4]=compression Flag, payload
                data[2] = (byte)(msgLength / 256);
                // Example: a 200-byte payload gives length 201 (0x00, 0xC9), and 205 bytes are
                // written.
                data[3] = (byte)(msgLength % 256);
                var written = SslWrapper.shim_write(_tunnel, data,
                    CTRL_MSG_HDR_SIZE + msgLength);
                return written == (CTRL_MSG_HDR_SIZE + msgLength);
            }

        }

    }
}
