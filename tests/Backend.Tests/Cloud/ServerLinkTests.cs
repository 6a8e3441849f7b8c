/*
 * Each test points the server at a fresh StandInPortal through ObsidianConfig, adds a trial
 * customer in tenant Guid.Empty and signs in as SysAdmin. The first test checks a refused key, a
 * successful link and an unlink through LinkCredentialStore. The other two also set the Online
 * flag, so a link starts the hub login. They then call server methods through the portal's invoke
 * endpoint, or read the statistics the server sent. Linking writes a key file at store.KeyPath, so
 * every test clears it in finally.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian;
using ProtectorNet.Stubs.ObsidianPortalStandIn;
using Backend.Tests.Status;

namespace Backend.Tests.Cloud
{
    /// <summary>
    /// The server link to the vendor cloud (/api/ServerLink, 036 ObsidianHTTPClient and LinkCredentialStore) against the
    /// portal stand-in: a key the portal did not issue is refused with the portal's message, an issued one links the server
    /// (its tenant sent, the refresh token stored in link.key) and unlinking clears it.
    /// </summary>
    [Collection("Status metadata")]
    public class ServerLinkTests
    {
        [Fact]
        public async Task TheServerLinksWithAKeyThePortalIssuedAndAWrongKeyIsRefused()
        {
            using var portal = new StandInPortal(0);
            await using var web = new SignedInWebServer();
            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
                s.AddSingleton(new ObsidianConfig { OverridePortalAddress = portal.Address })));
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                db!.Customers.Add(SignedInWebServer.InTrial(factory.Services, new Customer("Northwind", "", null, null, null) { ServerAddress = "127.0.0.1" }));
                await db.SaveChangesAsync();
            }
            var store = factory.Services.GetRequiredService<LinkCredentialStore>();
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            try
            {
                // This key was not obtained from /standin/linkkeys, so the portal does not know
                // it.
                var refused = await client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = "0000000000000000" });
                Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                // The refusal carries the portal's message in its body, and nothing is stored.
                Assert.Contains("The link key is not valid or was already used.", await refused.Content.ReadAsStringAsync());
                Assert.Null(await store.Load());

                using var portalClient = new HttpClient { BaseAddress = new Uri(portal.Address) };
                var key = (await (await portalClient.PostAsync("/standin/linkkeys", null)).Content.ReadFromJsonAsync<JsonObject>())!["LinkKey"]!.ToString();
                var linked = await client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = key });
                Assert.Equal(HttpStatusCode.OK, linked.StatusCode);

                // Exactly one server has registered with the portal; its registration request
                // listed the tenant by the customer's name.
                var server = Assert.Single((await portalClient.GetFromJsonAsync<JsonArray>("/standin/servers"))!)!;
                Assert.Equal("Northwind", server["Request"]!["Tenants"]![0]!["Name"]!.ToString());
                var credentials = await store.Load();
                // The stored credentials hold the id the portal gave the server.
                Assert.Equal((int)server["Id"]!, credentials!.LinkedServerId);
                // The key file's text does not contain the refresh token verbatim.
                Assert.DoesNotContain(credentials.RefreshToken, await File.ReadAllTextAsync(store.KeyPath));

                // DELETE unlinks the server, after which the store loads nothing.
                Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync("/api/ServerLink")).StatusCode);
                Assert.Null(await store.Load());
            }
            finally
            {
                if (File.Exists(store.KeyPath))
                    await store.Save(null);
            }
        }

        /// <summary>The main vendor build with the Online flag, which the hub connection needs (neither build here has it).</summary>
        private sealed class OnlineVendorFeatures : VendorSpecific.VendorFeatures
        {
            /// <summary>
            /// The OR keeps the base build's flags and adds only Online, which the hub login needs.
            /// </summary>
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.Online;
        }

        [Fact]
        public async Task ALinkedServerLogsInToTheHubAndAPushedLicenceStillMeetsTheKeyCheck()
        {
            using var portal = new StandInPortal(0);
            await using var web = new SignedInWebServer();
            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
            {
                s.AddSingleton(new ObsidianConfig { OverridePortalAddress = portal.Address });
                s.AddSingleton<IVendorFeatures>(new OnlineVendorFeatures());
            }));
            var locator = factory.Services.GetRequiredService<ITenantDatabaseLocator>();
            using (var db = await locator.LocateDatabase(Guid.Empty))
            {
                db!.Customers.Add(SignedInWebServer.InTrial(factory.Services, new Customer("Northwind", "", null, null, null) { ServerAddress = "127.0.0.1" }));
                await db.SaveChangesAsync();
            }
            var store = factory.Services.GetRequiredService<LinkCredentialStore>();
            var hub = factory.Services.GetRequiredService<ObsidianSignalRClientV2>();
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            using var portalClient = new HttpClient { BaseAddress = new Uri(portal.Address) };
            try
            {
                var key = (await (await portalClient.PostAsync("/standin/linkkeys", null)).Content.ReadFromJsonAsync<JsonObject>())!["LinkKey"]!.ToString();
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = key })).StatusCode);
                var until = DateTime.UtcNow.AddSeconds(60);
                while (!hub.Authorized && DateTime.UtcNow < until)
                    await Task.Delay(100);
                Assert.True(hub.Authorized);
                // The linked server id addresses this server at the portal's invoke endpoint.
                var id = (int)(await store.Load())!.LinkedServerId;

                // Posts the argument as a one-element array to the portal. The portal calls the
                // method on this server over the hub and returns its integer MethodResult.
                async Task<int> Invoke(string method, object argument) =>
                    (int)(await (await portalClient.PostAsJsonAsync($"/standin/servers/{id}/invoke/{method}", new[] { argument })).Content.ReadFromJsonAsync<JsonNode>())!;
                // MethodResult: 20 AccountNumberNotSet before the account number, 0 Success, 1 UnhandledException.
                Assert.Equal(20, await Invoke("UpdateLicense", new { TenantId = Guid.Empty, LicenseType = 0, LicenseKey = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY" }));
                // The account number is set as the long 123456 and reads back below as the string
                // "123456".
                Assert.Equal(0, await Invoke("SetAccountNumber", new { TenantId = Guid.Empty, AccountNumber = 123456L }));
                // With the account number set, the same licence call gets past the account check
                // and returns 1. The check below shows that no SKey was stored.
                Assert.Equal(1, await Invoke("UpdateLicense", new { TenantId = Guid.Empty, LicenseType = 0, LicenseKey = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY" }));
                using var db = await locator.LocateDatabase(Guid.Empty);
                // AsNoTracking reads the row as saved by the server, not from a cached entity.
                var customer = await db!.Customers.AsNoTracking().SingleAsync();
                Assert.Equal("123456", customer.AccountNumber);
                Assert.Null(customer.SKey);
            }
            finally
            {
                if (File.Exists(store.KeyPath))
                    await store.Save(null);
            }
        }

        [Fact]
        public async Task TheHubLoginSendsTheStatisticsAndTheNextOneCarriesTheAccountNumberThePortalPushed()
        {
            using var portal = new StandInPortal(0);
            await using var web = new SignedInWebServer();
            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
            {
                s.AddSingleton(new ObsidianConfig { OverridePortalAddress = portal.Address });
                s.AddSingleton<IVendorFeatures>(new OnlineVendorFeatures());
            }));
            // The two partitions give the Partitions count of 2 that the first statistics must
            // report.
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(factory.Services, new Customer("Northwind", "", null, null, null) { ServerAddress = "127.0.0.1" });
                db!.AddRange(new Partition("Main") { Customer = customer }, new Partition("Annex") { Customer = customer });
                await db.SaveChangesAsync();
            }
            var store = factory.Services.GetRequiredService<LinkCredentialStore>();
            var hub = factory.Services.GetRequiredService<ObsidianSignalRClientV2>();
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            using var portalClient = new HttpClient { BaseAddress = new Uri(portal.Address) };
            // Polls every 100 ms for up to 60 seconds until count UpdateDeploymentStats messages
            // are at the portal, and returns the first argument of the last one. For example,
            // Statistics(2) returns the statistics sent by the second login, and more than two
            // messages fail the assertion.
            async Task<JsonNode> Statistics(int count)
            {
                var until = DateTime.UtcNow.AddSeconds(60);
                List<JsonNode> stats;
                while ((stats = (await portalClient.GetFromJsonAsync<JsonArray>("/standin/messages"))!.Where(m => m!["Method"]!.ToString() == "UpdateDeploymentStats").ToList()).Count < count && DateTime.UtcNow < until)
                    await Task.Delay(100);
                Assert.Equal(count, stats.Count);
                return stats[^1]!["Args"]![0]!;
            }
            // Each link asks the portal for a new key, because the second link below cannot reuse
            // the first key.
            async Task Link()
            {
                var key = (await (await portalClient.PostAsync("/standin/linkkeys", null)).Content.ReadFromJsonAsync<JsonObject>())!["LinkKey"]!.ToString();
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = key })).StatusCode);
            }
            try
            {
                // The first hub login sends statistics for tenant Guid.Empty with account number
                // 0, since none has been set yet.
                await Link();
                var stats = await Statistics(1);
                Assert.Equal(Guid.Empty, stats["tenantId"]!.GetValue<Guid>());
                Assert.Equal(0, (int)stats["accountNumber"]!);
                Assert.Equal(2, (int)stats["counts"]!["Partitions"]!);
                var id = (await store.Load())!.LinkedServerId;
                // The invoke body is the MethodResult as text; "0" means the account number was
                // set.
                Assert.Equal("0", (await (await portalClient.PostAsJsonAsync($"/standin/servers/{id}/invoke/SetAccountNumber",
                    new[] { new { TenantId = Guid.Empty, AccountNumber = 123456L } })).Content.ReadAsStringAsync()));

                // The loop waits until hub.Connection is null, so the relink below makes a fresh
                // hub login that sends a second statistics message.
                Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync("/api/ServerLink")).StatusCode);
                var until = DateTime.UtcNow.AddSeconds(60);
                while (hub.Connection != null && DateTime.UtcNow < until)
                    await Task.Delay(100);
                await Link();
                // The account number pushed before unlinking survives it, and is carried in the
                // statistics of the next login.
                Assert.Equal(123456, (int)(await Statistics(2))["accountNumber"]!);
            }
            finally
            {
                if (File.Exists(store.KeyPath))
                    await store.Save(null);
            }
        }
    }
}
