using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Security;
using Backend.Tests.Status;

namespace Backend.Tests.AlarmPanels
{
    /// <summary>
    /// An alarm-panel bridge joins the web server's /rt/alarmHub and asks to be a new alarm server: with no
    /// panel waiting for a server it is kept as an unknown server for an administrator to adopt; a key that
    /// is no public key is refused.
    /// </summary>
    [Collection("Status metadata")]
    public class AlarmHubTests
    {
        [Fact]
        public async Task ANewBridgeIsKeptAsAnUnknownAlarmServer()
        {
            await using var web = new SignedInWebServer();
            var factory = web.Factory;
            await using var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(factory.Server.BaseAddress, "rt/alarmHub"), options =>
                {
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                })
                .Build();
            await hub.StartAsync();
            var publicKey = new PKICrypto().EncodePublicKey();

            Assert.False(await hub.InvokeAsync<bool>("NewRENBELIXServer", 0, "not a key"));
            Assert.True(await hub.InvokeAsync<bool>("NewRENBELIXServer", 0, publicKey));

            using var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            Assert.Equal(publicKey, (await db!.UnknownAlarmServers.SingleAsync()).PublicKey);
        }
    }
}
