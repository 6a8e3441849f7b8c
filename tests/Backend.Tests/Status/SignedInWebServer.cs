using Microsoft.FeatureManagement;
using Microsoft.Extensions.Configuration;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using ProtectorNet.AdminActivity;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Licensing;
using ProtectorNet;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Middleware;
using ProtectorNet.WebServices;
using Backend.Tests.WebServer;

namespace Backend.Tests.Status
{
    /// <summary>
    /// The web server of <see cref="TestWebServer"/> (its own database, dropped at the end) and the sign-in
    /// cookie of a system administrator of the single tenant.
    /// </summary>
    public sealed class SignedInWebServer : IAsyncDisposable
    {
        private readonly TestWebServer _server = new();
        public WebApplicationFactory<App.WebServer.Program> Factory { get; }
        public string Cookie { get; }

        public SignedInWebServer()
        {
            Factory = _server.WithWebHostBuilder(_ => { });
            Cookie = CookieOf(SysAdmin());
        }

        /// <summary>
        /// The embedded vendor build (028 EmbeddedVendorFeatures) in place of the main one, with the features its flags switch on.
        /// </summary>
        public static void UseEmbeddedVendor(IServiceCollection services)
        {
            var vendor = new VendorSpecific.EmbeddedVendorFeatures();
            var features = new ConfigurationBuilder();
            vendor.GenerateFeatureConfig(features);
            services.AddSingleton<IVendorFeatures>(vendor);
            services.AddSingleton<IFeatureDefinitionProvider>(new ConfigurationFeatureDefinitionProvider(features.Build()));
        }

        /// <summary>
        /// The customer in the trial that a fresh install's first run starts (031 CustomerController): the licence
        /// identifiers that ILicenseManager.GenerateIdentifiers makes today, and today as the licence start date.
        /// </summary>
        public static Customer InTrial(IServiceProvider services, Customer customer)
        {
            var ids = services.GetRequiredService<ILicenseManager>().GenerateIdentifiers().GetAwaiter().GetResult();
            (customer.FKey, customer.DKey, customer.LKey) = (ids.FKey, ids.DKey, ids.MKey);
            customer.OriginalLicenseStartDate = DateTime.UtcNow;
            return customer;
        }

        /// <summary>
        /// A system administrator of the single tenant.
        /// </summary>
        public static ClaimsIdentity SysAdmin() => new(
        [
            new Claim(ClaimTypes.Name, "admin"), new Claim(ClaimTypes.Role, "sysadmin"), new Claim("TenantId", Guid.Empty.ToString()),
            new Claim("AdministratorId", "1"), new Claim("CustomerId", "1"), new Claim("Language", "en-US"),
        ], CookieAuthenticationDefaults.AuthenticationScheme);

        /// <summary>
        /// The cookie the sign-in would set for this session, made by the web server's own cookie scheme.
        /// </summary>
        public string CookieOf(ClaimsIdentity identity) => CookieOf(Factory, identity);

        public static string CookieOf(WebApplicationFactory<App.WebServer.Program> factory, ClaimsIdentity identity) =>
            CookieAuthenticationDefaults.CookiePrefix + CookieAuthenticationDefaults.AuthenticationScheme + "=" +
            factory.Services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>()
                .Get(CookieAuthenticationDefaults.AuthenticationScheme).TicketDataFormat.Protect(
                    new AuthenticationTicket(new ClaimsPrincipal(identity), CookieAuthenticationDefaults.AuthenticationScheme));

        public async ValueTask DisposeAsync()
        {
            await Factory.DisposeAsync();
            _server.Dispose();
        }
    }
}
