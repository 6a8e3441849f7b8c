using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.Db.EntraID;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.DirectorySync
{
    /// <summary>
    /// The web server's Entra ID settings (/api/EntraId): the card and PIN fields read from the directory,
    /// kept with the tenant's configuration and listed with its secret masked.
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

            var added = await client.PostAsync("/api/EntraID/CredentialField", Json("{\"CredentialMethod\":1,\"CredentialType\":0,\"CardField\":\"employeeId\",\"FixedSiteCode\":12}"));
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var refused = await client.PostAsync("/api/EntraID/CredentialField", Json("{\"CredentialMethod\":1,\"CredentialType\":0,\"CardField\":\"employeeId\"}"));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);

            var listed = JObject.Parse(await (await client.GetAsync("/api/EntraId")).Content.ReadAsStringAsync());
            Assert.Equal("******", (string)listed["config"]!["clientSecret"]!);
            var field = Assert.Single((JArray)listed["credentialConfigurations"]!);
            Assert.Equal(("employeeId", 12), ((string)field["cardField"]!, (int)field["fixedSiteCode"]!));
        }
    }
}
