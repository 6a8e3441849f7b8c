using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.TestHost;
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
                var refused = await client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = "0000000000000000" });
                Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                Assert.Contains("The link key is not valid or was already used.", await refused.Content.ReadAsStringAsync());
                Assert.Null(await store.Load());

                using var portalClient = new HttpClient { BaseAddress = new Uri(portal.Address) };
                var key = (await (await portalClient.PostAsync("/standin/linkkeys", null)).Content.ReadFromJsonAsync<JsonObject>())!["LinkKey"]!.ToString();
                var linked = await client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = key });
                Assert.Equal(HttpStatusCode.OK, linked.StatusCode);

                var server = Assert.Single((await portalClient.GetFromJsonAsync<JsonArray>("/standin/servers"))!)!;
                Assert.Equal("Northwind", server["Request"]!["Tenants"]![0]!["Name"]!.ToString());
                var credentials = await store.Load();
                Assert.Equal((int)server["Id"]!, credentials!.LinkedServerId);
                Assert.DoesNotContain(credentials.RefreshToken, await File.ReadAllTextAsync(store.KeyPath));

                Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync("/api/ServerLink")).StatusCode);
                Assert.Null(await store.Load());
            }
            finally
            {
                if (File.Exists(store.KeyPath))
                    await store.Save(null);
            }
        }
    }
}
