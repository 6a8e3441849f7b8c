using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Npgsql;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;

namespace Backend.Tests.Status
{
    /// <summary>
    /// A browser joins the web server's realtime hub with its sign-in cookie, subscribes to a
    /// status id and is sent the change the status tracker records.
    /// </summary>
    [Collection("Status metadata")]
    public class NotificationHubTests
    {
        private static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        [Fact]
        public async Task SubscribedBrowserGetsAStatusChange()
        {
            var name = "backend_hub_" + Guid.NewGuid().ToString("N")[..12];
            try
            {
                await JoinAndReceive(name);
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                await using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ToString());
                await conn.OpenAsync();
                await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", conn);
                await drop.ExecuteNonQueryAsync();
            }
        }

        private static async Task JoinAndReceive(string name)
        {
            using var factory = new WebApplicationFactory<App.WebServer.Program>().WithWebHostBuilder(web => web
                .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["ConnectionStrings:MainDatabaseContext"] = new NpgsqlConnectionStringBuilder(Server) { Database = name }.ToString()
                }))
                .ConfigureTestServices(services =>
                {
                    services.TryAddSingleton(Unjoined<IAlarmFactory>.Create());
                    services.TryAddSingleton(Unjoined<IRecordingSessionStore>.Create());
                    services.TryAddSingleton(Unjoined<IVendorFeatures>.Create());
                    services.TryAddSingleton(Unjoined<ILicenseDirector>.Create());
                    services.TryAddSingleton(Unjoined<IRawCardDataSubscription>.Create());
                    services.TryAddSingleton(Unjoined<IPrivilegeCache>.Create());
                }));

            // The cookie the sign-in would set, made by the web server's own cookie scheme.
            var cookie = factory.Services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>()
                .Get(CookieAuthenticationDefaults.AuthenticationScheme).TicketDataFormat.Protect(new AuthenticationTicket(
                    new ClaimsPrincipal(new ClaimsIdentity(
                    [
                        new Claim(ClaimTypes.Name, "admin"), new Claim(ClaimTypes.Role, "sysadmin"), new Claim("TenantId", Guid.Empty.ToString()),
                        new Claim("AdministratorId", "1"), new Claim("CustomerId", "1"),
                    ], CookieAuthenticationDefaults.AuthenticationScheme)),
                    CookieAuthenticationDefaults.AuthenticationScheme));

            var tracker = factory.Services.GetRequiredService<IStatusTracker>();
            var features = factory.Services.GetRequiredService<IDeviceFeatureCache>();
            var panel = (AlarmPanelStatusEntity)tracker.GetOrAdd(Guid.Empty, StatusEntityCategory.AlarmPanel, 5,
                _ => new AlarmPanelStatusEntity(Guid.Empty, 5, 1, "alarm-5", "RENBELIX", new LocalTimeProvider(), features));

            await using var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(factory.Server.BaseAddress, "rt/notificationHub"), options =>
                {
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                    options.Headers["Cookie"] = $"{CookieAuthenticationDefaults.CookiePrefix}{CookieAuthenticationDefaults.AuthenticationScheme}={cookie}";
                })
                .Build();
            var received = new TaskCompletionSource<Dictionary<string, string>>(TaskCreationOptions.RunContinuationsAsynchronously);
            hub.On<Dictionary<string, string>>("status", message => received.TrySetResult(message));
            await hub.StartAsync();

            var subscription = await hub.InvokeAsync<Guid>("SubscribeToStatusIds", new List<string> { panel.StatusId });
            Assert.NotEqual(Guid.Empty, subscription);
            panel.Connection = ConnectionStatus.Online;

            var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(panel.StatusId, message["statusId"]);
            Assert.Equal("Online", message["Connection"]);
        }
    }
}
