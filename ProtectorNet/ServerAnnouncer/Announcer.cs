using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.ServerAnnouncer
{
    /// <summary>
    /// A known UDP announcer to allow ProtectorNet panels to connect to the correct server
    /// </summary>
    public class Announcer : IDisposable, IAnnouncer
    {
        ILogger<Announcer> _log;
        private AnnouncerConfiguration _config;
        private Timer _announceTimer;

        public Announcer(AnnouncerConfiguration config, ILogger<Announcer> log)
        {
            _config = config;
            _log = log;
            //Initialize the timer so we have it when we need it.
            _announceTimer = new Timer(o =>
            {
                //Timeout elapsed, announce
                if (CanAnnounce(config.AnnouncerAddress, out IPAddress localIPaddress))
                    DoAnnounce(localIPaddress);
            }, this, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// A configured address that parses is used as given. An empty or unparsable one falls back
        /// to autodetection and logs a warning for the unparsable case.
        /// </summary>
        private bool CanAnnounce(string localIP, out IPAddress localIPaddress)
        {
            localIPaddress = null;

            if (!String.IsNullOrEmpty(localIP))
            {
                // make sure the IP is valid
                if (IPAddress.TryParse(localIP, out localIPaddress)) return true;
                else if (!String.IsNullOrEmpty(localIP)) _log.LogWarning("Invalid Announcer address of {0} specified. Ignoring and autodetecting address", localIP);
            }

            //we didn't yet have our IP, try it dynamically
            try
            {
                localIPaddress = GetLocalIPAddress();
                //if the ip address is null, assume the server is configured incorrectly to have an IP, so don't spam the system with an announcement
                if (localIPaddress == null)
                {
                    _log.LogWarning("Announcer was unable to determine the local ip address of this computer. No announcement can be made");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Announcer encountered an error when trying to get the local ip address");
                return false;
            }
            return true;
        }

        public Task Start()
        {
            if (!IsRunning && _config.Enabled)
            {
                // The first announcement fires immediately, then repeats every
                // MinimumTransmitFrequency milliseconds.
                _announceTimer.Change(0, _config.MinimumTransmitFrequency);
                IsRunning = true;
            }
            // The returned task is already complete, and its value carries no meaning.
            return Task.FromResult(false);
        }

        public Task Stop()
        {
            _announceTimer.Change(Timeout.Infinite, Timeout.Infinite);
            IsRunning = false;
            return Task.FromResult(false);
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Cards with a gateway are preferred first. If none qualify, one retry accepts any IPv4
        /// card that is up, and allowRecursiveCheck limits this to a single retry.
        /// </summary>
        private static IPAddress GetLocalIPAddress(bool inetfacingOnly = true, bool allowRecursiveCheck = true)
        {
            var card = inetfacingOnly ? NetworkInterface.GetAllNetworkInterfaces().Cast<NetworkInterface>().Where(netCard =>
            netCard.OperationalStatus == OperationalStatus.Up &&
            netCard.Supports(NetworkInterfaceComponent.IPv4) &&
            netCard.GetIPProperties().GatewayAddresses.Count > 0).FirstOrDefault() :
            NetworkInterface.GetAllNetworkInterfaces().Cast<NetworkInterface>().Where(netCard =>
            netCard.OperationalStatus == OperationalStatus.Up &&
            netCard.Supports(NetworkInterfaceComponent.IPv4)).FirstOrDefault();
            if (card == null)
                return allowRecursiveCheck ? GetLocalIPAddress(false, false) : null; //if we couldn't find an internet facing card, then try for anything
            var ipCard = card.GetIPProperties().UnicastAddresses;
            // Only the first card that matches is searched. Addresses starting with 169 are
            // skipped as link-local, along with loopback addresses.
            foreach (var ip in ipCard)
            {
                //make sure it's an ipv4 address and not link local (check for 169 starting address)
                if (ip.Address.AddressFamily == AddressFamily.InterNetwork && !ip.Address.ToString().StartsWith("169", StringComparison.CurrentCultureIgnoreCase)
                && !IPAddress.IsLoopback(ip.Address))
                    return ip.Address;
            }
            //if the ip address wasn't found, try using anything
            return allowRecursiveCheck ? GetLocalIPAddress(false, false) : null;
        }

        private void DoAnnounce(IPAddress localIPaddress)
        {
            UdpClient udpClient = null;
            try
            {
                _log.LogInformation("Announcing Server IP Address ({0}) via UDP to port {1}", localIPaddress, _config.SendingPort);
                //Send packet
                IPAnnouncePacket packet = new IPAnnouncePacket(localIPaddress);
                var packetData = packet.GetPacketData();
                IPEndPoint ep = new IPEndPoint(IPAddress.Broadcast, _config.SendingPort);
                // The socket binds locally to the same port it sends to, so it can fail if that
                // port is already bound on this machine.
                udpClient = new UdpClient(_config.SendingPort, AddressFamily.InterNetwork);
                udpClient.EnableBroadcast = true;
                udpClient.Connect(ep);
                //Use async methods for maximum compatiability with all OS variants
                Task.Factory.FromAsync(udpClient.BeginSend(packetData, packetData.Length, null, udpClient), udpClient.EndSend).ContinueWith(a =>
                {
                    a.GetAwaiter().GetResult();
                    _log.LogDebug("Announcer command sent successfully");
                }).Wait();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Announcer Encountered an error sending announcement message");
            }
            finally
            {
                if (udpClient != null)
                {
                    // Errors from closing are ignored so that cleanup cannot throw out of the
                    // timer callback.
                    try
                    {
                        udpClient.Close();
                    }
                    catch (SocketException)
                    {
                    }

                    udpClient.Close();
                }
            }
        }

        /// <summary>
        /// The timer is stopped before disposal so that no further ticks are queued.
        /// </summary>
        public void Dispose()
        {
            _announceTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _announceTimer.Dispose();
        }
    }
}
