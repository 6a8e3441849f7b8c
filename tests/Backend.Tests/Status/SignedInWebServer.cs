using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Licensing;
using ProtectorNet.WebServices;
using Backend.Tests.WebServer;

namespace Backend.Tests.Status
{
    /// <summary>
    /// The web server of <see cref="TestWebServer"/> (its own database, dropped at the end), with the
    /// services its other parts will register filled by <see cref="Unjoined{T}"/>, and the sign-in
    /// cookie of a system administrator of the single tenant.
    /// </summary>
    public sealed class SignedInWebServer : IAsyncDisposable
    {
        private readonly TestWebServer _server = new();
        public WebApplicationFactory<App.WebServer.Program> Factory { get; }
        public string Cookie { get; }

        public SignedInWebServer()
        {
            Factory = _server.WithWebHostBuilder(web => web
                .ConfigureTestServices(services =>
                {
                    services.TryAddSingleton(Unjoined<IAlarmFactory>.Create());
                    services.TryAddSingleton(Unjoined<IRecordingSessionStore>.Create());
                    services.TryAddSingleton(Unjoined<ILicenseDirector>.Create());
                    services.TryAddSingleton(Unjoined<IRawCardDataSubscription>.Create());
                }));

            // The cookie the sign-in would set, made by the web server's own cookie scheme.
            Cookie = CookieAuthenticationDefaults.CookiePrefix + CookieAuthenticationDefaults.AuthenticationScheme + "=" +
                Factory.Services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>()
                .Get(CookieAuthenticationDefaults.AuthenticationScheme).TicketDataFormat.Protect(new AuthenticationTicket(
                    new ClaimsPrincipal(new ClaimsIdentity(
                    [
                        new Claim(ClaimTypes.Name, "admin"), new Claim(ClaimTypes.Role, "sysadmin"), new Claim("TenantId", Guid.Empty.ToString()),
                        new Claim("AdministratorId", "1"), new Claim("CustomerId", "1"), new Claim("Language", "en-US"),
                    ], CookieAuthenticationDefaults.AuthenticationScheme)),
                    CookieAuthenticationDefaults.AuthenticationScheme));
        }

        public async ValueTask DisposeAsync()
        {
            await Factory.DisposeAsync();
            _server.Dispose();
        }
    }
}
