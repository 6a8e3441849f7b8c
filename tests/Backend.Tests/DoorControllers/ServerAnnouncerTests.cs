using System.Net;
using System.Net.Sockets;
using Backend.Tests.WebServer;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Backend.Tests.DoorControllers
{
    /// <summary>
    /// The UDP server announcer (114 AddAnnouncer/UseAnnouncer), switched on by its settings: the web server broadcasts its
    /// address to the panels' port. The announcer sends from the port it sends to, so nothing on this machine may listen
    /// there; the broadcast is read off the network interfaces by a packet socket (as root, as the tests run).
    /// </summary>
    [Collection("Status metadata")]
    public class ServerAnnouncerTests
    {
        [Fact]
        public async Task TheServerBroadcastsItsAddressToThePanelsPort()
        {
            var listener = new UdpClient(0);
            int port = ((IPEndPoint)listener.Client.LocalEndPoint!).Port;
            listener.Dispose();
            using var frames = new Socket(AddressFamily.Packet, SocketType.Raw, (ProtocolType)IPAddress.HostToNetworkOrder((short)3));
            using var server = new TestWebServer();
            using var factory = server.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["announcerSettings:Enabled"] = "true", ["announcerSettings:SendingPort"] = port.ToString(),
                ["announcerSettings:MinimumTransmitFrequency"] = "500", ["announcerSettings:AnnouncerAddress"] = "10.1.2.3",
            })));
            _ = factory.Services;

            var buffer = new byte[2048];
            var until = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                Assert.True(DateTime.UtcNow < until, "no announcement to UDP port " + port);
                if (frames.Poll(1_000_000, SelectMode.SelectRead) == false) continue;
                int n = frames.Receive(buffer);
                // Ethernet (14 bytes), IPv4 (protocol 17, UDP), UDP header (destination port at 2), then the announcement.
                if (n < 42 || buffer[12] != 8 || buffer[13] != 0 || buffer[23] != 17) continue;
                int udp = 14 + (buffer[14] & 15) * 4;
                if ((buffer[udp + 2] << 8 | buffer[udp + 3]) != port) continue;
                var packet = buffer[(udp + 8)..n];
                // Header 5A, sender AnyServer (0), receiver AnyPanel (1), command SendIPToPanel (1), 4 address bytes.
                Assert.Equal(new byte[] { 0x5A, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 1, 4, 10, 1, 2, 3 }, packet);
                return;
            }
        }
    }
}
