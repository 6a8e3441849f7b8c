using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.Lockset.Schlage.Middleware;

namespace Backend.Tests.Schlage
{
    /// <summary>
    /// The Schlage Server with a gateway session as engage/newCredentials leaves it (its serial and
    /// password in the websocket manager); the test is the gateway on /engage_wss, answering the
    /// server through the server's own request and response shapes.
    /// </summary>
    public class GatewaySessionTests : IDisposable
    {
        private const string Serial = "000000001234";
        private const string Password = "cGFzc3dvcmQ=";

        private readonly WebApplicationFactory<App.SchlageServer.Program> _factory;
        // The single tenant of a server that is not multi-tenant.
        private readonly Guid _tenantId = Guid.Empty;

        public GatewaySessionTests()
        {
            // Production, as the program runs: the lock database director and generator are
            // registered but made per session with it, so they can't be resolved on their own.
            // Its pipe link to a web server is not started: the pipe names are fixed, and the loop would outlive the test
            // and answer the web servers of other tests in this process from a disposed host.
            _factory = new WebApplicationFactory<App.SchlageServer.Program>().WithWebHostBuilder(builder => builder
                .UseEnvironment("Production")
                .ConfigureTestServices(services => services.AddSingleton<ISchlageGatewayServer>(s => new NotStartedGatewayServer(ActivatorUtilities.CreateInstance<SchlageGatewayServer>(s)))));

            var services = _factory.Services;
            var session = new GatewaySession(_tenantId, services.GetRequiredService<ICredentialConverter>(),
                services.GetRequiredService<IEngageGatewayLink>(), services.GetRequiredService<IServiceScopeFactory>(),
                services.GetRequiredService<ILogger<GatewaySession>>(), services.GetRequiredService<IWebsocketManager>(),
                services.GetRequiredService<ISchlageGatewayServer>(), Serial, Password, new SchlageGateway());
            services.GetRequiredService<IWebsocketManager>().AddSocket(session, Serial);
        }

        public void Dispose() => _factory.Dispose();

        private Task<WebSocket> ConnectAsGateway(string password)
        {
            var client = _factory.Server.CreateWebSocketClient();
            client.SubProtocols.Add("engage");
            client.ConfigureRequest = request => request.Headers["Authorization"] =
                "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Serial}:{password}"));
            return client.ConnectAsync(new Uri("wss://localhost/engage_wss"), CancellationToken.None);
        }

        [Fact]
        public async Task TheSessionListsTheGatewaysTwoLocks()
        {
            using var socket = await ConnectAsGateway(Password);
            // The session's first message, its event subscription, comes once it holds the socket.
            var subscription = await socket.ReceiveAsync(new byte[1 << 16], CancellationToken.None);
            Assert.Equal(WebSocketMessageType.Text, subscription.MessageType);
            var gateway = AnswerAsGateway(socket);

            var links = await _factory.Services.GetRequiredService<IEngageGatewayLink>().LinkList(_tenantId, Serial);

            Assert.Equal(new[] { "1", "2" }, links.LinkList.Select(e => e.LinkId));
            Assert.True(await _factory.Services.GetRequiredService<IEngageGatewayLink>().IsGatewayConnectionOpen(_tenantId, Serial));
            socket.Abort();
            await Task.WhenAny(gateway, Task.Delay(1000));
        }

        [Fact]
        public async Task AGatewayWithoutASessionIsNotFound()
        {
            var link = _factory.Services.GetRequiredService<IEngageGatewayLink>();

            Assert.False(await link.GatewaySessionEdgeDeviceConnectionStatus("000000005678", "1"));
            Assert.Null(await link.GatwaySessionEdgeDeviceStatus("000000005678", "Get", "A1B2C3D4E5F60001", null, null));
            Assert.Empty(await link.SendLockStatus(_tenantId, new List<string> { "5678" }));
        }

        [Fact]
        public async Task AGatewayWithTheWrongPasswordIsRefused()
        {
            await Assert.ThrowsAsync<InvalidOperationException>(() => ConnectAsGateway("wrong"));
        }

        private sealed class NotStartedGatewayServer(ISchlageGatewayServer server) : ISchlageGatewayServer
        {
            public IEngageWebServerLink WebServer => server.WebServer;
            public Task Start() => Task.CompletedTask;
            public byte[] getCa() => server.getCa();
            public void setCa(byte[] caData) => server.setCa(caData);
        }

        /// <summary>
        /// Two locks on the link list; anything else the server asks is not found.
        /// </summary>
        private static async Task AnswerAsGateway(WebSocket socket)
        {
            var buffer = new byte[1 << 16];
            while (socket.State == WebSocketState.Open)
            {
                var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                var text = Encoding.UTF8.GetString(buffer, 0, received.Count);
                var request = JsonConvert.DeserializeObject<EngageJsonRequest>(text);
                var linkList = new GatewayLinkListResponse
                {
                    LinkList = new List<GatewayLinkListResponseBody>
                    {
                        new() { LinkId = "1", DeviceId = "A1B2C3D4E5F60001", LinkCommStatus = "connected" },
                        new() { LinkId = "2", DeviceId = "A1B2C3D4E5F60002", LinkCommStatus = "connected" },
                    }
                };
                var response = request.Request.Path == "/edgeDevices/linkList"
                    ? new { requestId = request.RequestId, response = new { status = "200", messageBody = JsonConvert.SerializeObject(linkList) } }
                    : new { requestId = request.RequestId, response = new { status = "404", messageBody = "{}" } };
                await socket.SendAsync(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
        }
    }
}
