using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.Db.EntraID;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;
using ProtectorNet.Stubs.GraphStandIn;

namespace Backend.Tests.DirectorySync
{
    /// <summary>
    /// The web server's Entra ID settings (/api/EntraId): the card and PIN fields read from the directory,
    /// kept with the tenant's configuration and listed with its secret masked; a directory group (stubs/GraphStandIn) linked to
    /// an access privilege group, its members imported with their cards and removed by the delta sync.
    /// </summary>
    [Collection("Status metadata")]
    public class EntraIdTests
    {
        private static StringContent Json(string body) => new(body, Encoding.UTF8, "application/json");

        [Fact]
        public async Task ACardFieldIsKeptAndListedAndOneWithoutItsSiteCodeIsRefused()
        {
            await using var server = new SignedInWebServer();
            var factory = server.Factory;
            using (var db = (await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!)
            {
                var customer = SignedInWebServer.InTrial(factory.Services, new Customer("Customer", "", null, null, null) { ServerAddress = "127.0.0.1", ServerPort = 11000 });
                db.AddRange(new Partition("Main") { Customer = customer }, new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer },
                    new EntraIDConfig { TenantId = "contoso", ClientId = "app", ClientSecret = "sealed", PollingTime = 15 });
                await db.SaveChangesAsync();
            }
            using var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));

            // The first field carries FixedSiteCode 12 and is accepted. The same field without
            // FixedSiteCode is refused with 400 and is not added, which the single listed entry
            // confirms.
            var added = await client.PostAsync("/api/EntraID/CredentialField", Json("{\"CredentialMethod\":1,\"CredentialType\":0,\"CardField\":\"employeeId\",\"FixedSiteCode\":12}"));
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var refused = await client.PostAsync("/api/EntraID/CredentialField", Json("{\"CredentialMethod\":1,\"CredentialType\":0,\"CardField\":\"employeeId\"}"));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);

            var listed = JObject.Parse(await (await client.GetAsync("/api/EntraId")).Content.ReadAsStringAsync());
            Assert.Equal("******", (string)listed["config"]!["clientSecret"]!);
            var field = Assert.Single((JArray)listed["credentialConfigurations"]!);
            // Comparing a tuple checks the card field and its site code in one assertion.
            Assert.Equal(("employeeId", 12), ((string)field["cardField"]!, (int)field["fixedSiteCode"]!));
        }
    
        [Fact]
        public async Task ALinkedGroupsMembersAreImportedWithTheirCardsAndOneWhoLeavesIsRemovedByTheDeltaSync()
        {
            var certFile = Path.GetTempFileName();
            await using var graph = await StandInGraph.Start(0, "contoso", "app-id", "app-secret", certFile);
            // The stand-in's certificate is trusted by this user's root store while the test runs.
            using var certificate = X509Certificate2.CreateFromPem(File.ReadAllText(certFile));
            // The current user's root store is opened read-write to add the certificate. The
            // finally block removes it again and deletes the temp file.
            using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            roots.Open(OpenFlags.ReadWrite);
            roots.Add(certificate);
            try
            {
                using var directory = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true }) { BaseAddress = new Uri(graph.Address) };
                // Each seeding POST returns the new object's "id", which later calls use in member
                // paths and in EntraGroupId.
                async Task<string> Added(string path, string body) => (string)JObject.Parse(await (await directory.PostAsync(path, Json(body))).Content.ReadAsStringAsync())["id"]!;
                var ann = await Added("/standin/users", "{\"displayName\":\"Ann Ode\",\"givenName\":\"Ann\",\"surname\":\"Ode\",\"employeeId\":\"5001\"}");
                var ben = await Added("/standin/users", "{\"displayName\":\"Ben Ash\",\"givenName\":\"Ben\",\"surname\":\"Ash\",\"employeeId\":\"5002\"}");
                var group = await Added("/standin/groups", "{\"displayName\":\"Door staff\"}");
                await directory.PostAsync($"/standin/groups/{group}/members/{ann}", null);
                await directory.PostAsync($"/standin/groups/{group}/members/{ben}", null);

                await using var server = new SignedInWebServer();
                // Authority is the host and port without a scheme. It overrides the Graph host,
                // while the authority host gets the full address with a trailing slash.
                var host = new Uri(graph.Address).Authority;
                // WithWebHostBuilder yields a derived factory, so the seeding, the database reads
                // and the client below all use this factory, not server.Factory.
                var factory = server.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["EntraID:OverrideAuthorityHost"] = graph.Address + "/", ["EntraID:OverrideGraphHost"] = host,
                })));
                int partitionId, holidaysId;
                using (var db = (await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!)
                {
                    var customer = SignedInWebServer.InTrial(factory.Services, new Customer("Customer", "", null, null, null) { ServerAddress = "127.0.0.1", ServerPort = 11000 });
                    var partition = new Partition("Main") { Customer = customer };
                    var holidays = new HolidayUserGroup(1, "Holidays") { Partition = partition };
                    db.AddRange(partition, holidays, new SecurityLevel { Name = "Normal", Customer = customer },
                        new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                    await db.SaveChangesAsync();
                    (partitionId, holidaysId) = (partition.Id, holidays.Id);
                }
                using var client = factory.CreateClient();
                client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
                // Ok asserts a 200 status with the body as the failure message and returns the
                // body so callers can parse it.
                async Task<string> Ok(HttpResponseMessage response)
                {
                    var text = await response.Content.ReadAsStringAsync();
                    Assert.True(response.StatusCode == HttpStatusCode.OK, text);
                    return text;
                }

                var refused = await client.PutAsync("/api/EntraID/ValidateCredentials", Json("{\"TenantId\":\"contoso\",\"ClientId\":\"app-id\",\"ClientSecret\":\"wrong\",\"Cloud\":0}"));
                Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                Assert.Contains("ClientSecretCredential authentication failed", await refused.Content.ReadAsStringAsync());
                await Ok(await client.PostAsync("/api/EntraId/AddCredentials", Json("{\"TenantId\":\"contoso\",\"ClientId\":\"app-id\",\"ClientSecret\":\"app-secret\",\"PollingTime\":60,\"Cloud\":0}")));
                await Ok(await client.PostAsync("/api/EntraID/CredentialField", Json("{\"CredentialMethod\":1,\"CredentialType\":0,\"CardField\":\"employeeId\",\"FixedSiteCode\":12}")));
                var apg = (int)JObject.Parse(await Ok(await client.PostAsync("/api/AccessPrivilegeGroups", Json(
                    $"{{\"GroupType\":3,\"EntraGroupId\":\"{group}\",\"Name\":\"Door staff\",\"HolidayTimeZoneGroupId\":{holidaysId},\"PartitionId\":{partitionId},\"Readers\":[],\"Users\":[],\"Floors\":[],\"Tags\":[]}}"))))["id"]!;
                await Ok(await client.PostAsync($"/api/EntraID/AddGroup/{apg}", null));
                // ForceSync runs the sync immediately instead of waiting for the 60 of
                // PollingTime.
                await Ok(await client.PutAsync("/api/EntraId/ForceSync", null));
                // A new context on each call reads the rows the sync has just written. It yields
                // each directory-imported user's first name, whether the user is soft-deleted, and
                // the first undeleted card number or null. Rows are ordered by first name.
                async Task<List<(string, bool, int?)>> Imported()
                {
                    using var db = (await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;
                    var users = await db.Users.Include(u => u.Cards).Where(u => u.EntraId != null).OrderBy(u => u.FirstName).ToListAsync();
                    return users.Select(u => (u.FirstName, u.DeletedOn != null, u.Cards.Where(c => c.DeletedOn == null).Select(c => (int?)c.CardNumber).FirstOrDefault())).ToList();
                }
                Assert.Equal([("Ann", false, 5001), ("Ben", false, 5002)], await Imported());

                await directory.DeleteAsync($"/standin/groups/{group}/members/{ben}");
                await Ok(await client.PutAsync("/api/EntraId/ForceSync", null));
                // After Ben leaves the group, the next sync soft-deletes him and leaves him no
                // undeleted card, while Ann is unchanged.
                Assert.Equal([("Ann", false, 5001), ("Ben", true, null)], await Imported());
            }
            finally
            {
                // The certificate is removed even when an assertion failed, so it stays trusted
                // only while the test runs.
                roots.Remove(certificate);
                File.Delete(certFile);
            }
        }
    }
}
