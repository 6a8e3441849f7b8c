using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Licensing
{
    /// <summary>
    /// The on-premises licence as the web server registers it, on a fresh install: the trial that the
    /// install's identifiers start, response keys refused, and the licence expired past trial and grace.
    /// </summary>
    [Collection("Status metadata")]
    public class DeployedLicenseTests
    {
        /// <summary>A customer in the trial the first-run setup starts (SignedInWebServer.InTrial).</summary>
        private static async Task<Customer> AddCustomer(SignedInWebServer web, Action<Customer>? change = null)
        {
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer("Customer", "", null, null, null) { ServerAddress = "127.0.0.1", ServerPort = 11000 });
            change?.Invoke(customer);
            db.Customers.Add(customer);
            await db.SaveChangesAsync();
            return await db.Customers.AsNoTracking().SingleAsync();
        }

        [Fact]
        public async Task AFreshInstallRunsTheTrialAndRefusesResponseKeys()
        {
            await using var web = new SignedInWebServer();
            var customer = await AddCustomer(web);
            var services = web.Factory.Services;

            var license = await services.GetRequiredService<ILicenseDirector>().GetLicense(Guid.Empty, customer);
            Assert.Equal(LicenseStatus.Trial, license.Status);
            Assert.Equal(DateTime.UtcNow.Date.AddDays(30), license.ExpiryDate!.Value.Date);
            Assert.Equal(40, license.NumberOfDoorsSupported);

            var manager = services.GetRequiredService<ILicenseManager>();
            foreach (var key in new[] { "ABC-123", "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY" })
            {
                var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => manager.UpdateLicense(Guid.Empty, customer, key));
                Assert.Equal("Invalid Response Key Specified", refused.Message);
            }
            Assert.Null(customer.SKey);
            await Assert.ThrowsAsync<InvalidOperationException>(() => manager.GenerateChallengeKey(Guid.Empty, customer));
        }

        [Fact]
        public async Task PastTrialAndGraceTheLicenceIsExpired()
        {
            await using var web = new SignedInWebServer();
            // The install date moved back 60 days (30 of trial, 15 of grace), with the identifiers of that
            // date, and the grace counted from the sign-in that found the trial over.
            var installed = DateTime.UtcNow.AddDays(-60);
            using var sha1 = System.Security.Cryptography.SHA1.Create();
            var customer = await AddCustomer(web, c =>
            {
                c.OriginalLicenseStartDate = installed;
                c.DKey = sha1.ComputeHash(Encoding.ASCII.GetBytes(installed.ToString("yyMMdd")));
                c.FKey = sha1.ComputeHash(Encoding.ASCII.GetBytes(installed.AddYears(1).ToString("yyMMdd")));
                c.LUL = DateTime.UtcNow.AddDays(-20);
            });

            var license = await web.Factory.Services.GetRequiredService<ILicenseDirector>().GetLicense(Guid.Empty, customer);
            Assert.Equal(LicenseStatus.Expired, license.Status);
            Assert.Equal(0, license.NumberOfDoorsSupported);

            // The licence page and the key entry stay open past the licence.
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            var page = await client.GetAsync("/api/Licensing");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Equal((int)LicenseStatus.Expired, (int)JObject.Parse(await page.Content.ReadAsStringAsync())["status"]!["status"]!);
            var key = await client.PutAsync("/api/Licensing", new StringContent("{\"Responsekey\":\"ABC-123\"}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, key.StatusCode);
            Assert.Contains("Response key is invalid.", await key.Content.ReadAsStringAsync());
        }
    }
}
