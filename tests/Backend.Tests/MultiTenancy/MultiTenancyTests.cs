using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Npgsql;
using Backend.Tests.WebServer;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace Backend.Tests.MultiTenancy
{
    /// <summary>
    /// The web server in multi-tenant mode: the tenant middleware routes a request by the first
    /// label of its host, and each tenant reads its own database; a removed tenant is no longer served.
    /// </summary>
    // The web server makes the status tracker, whose metadata cache loads once per process.
    [Collection("Status metadata")]
    public class MultiTenancyTests
    {
        private static async Task AddCustomField(MultiTenantWebServer web, string tenant, string name)
        {
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(web.Tenants[tenant]);
            var customer = new Customer { Name = tenant, ServerAddress = "127.0.0.1" };
            db!.Customers.Add(customer);
            await db.SaveChangesAsync();
            db.UserDescriptionFields.Add(new UserDescriptionField(customer.Id, name) { Type = UserDescriptionType.String });
            await db.SaveChangesAsync();
        }

        private static async Task<string[]> CustomFields(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var result = JObject.Parse(await response.Content.ReadAsStringAsync());
            return ((JArray)result["results"]!).Select(a => (string)a["name"]!).ToArray();
        }

        [Fact]
        public async Task EachTenantsHostSeesOnlyItsOwnData()
        {
            await using var web = new MultiTenantWebServer("a", "b");
            await AddCustomField(web, "a", "Department");
            await AddCustomField(web, "b", "Badge colour");

            Assert.Equal(new[] { "Department" }, await CustomFields(await web.Client("a.localhost").GetAsync("/api/CustomFields")));
            Assert.Equal(new[] { "Badge colour" }, await CustomFields(await web.Client("b.localhost").GetAsync("/api/CustomFields")));

            // A host with no first label names no tenant.
            var bare = await web.Client("localhost").GetAsync("/api/CustomFields");
            Assert.Equal(HttpStatusCode.BadRequest, bare.StatusCode);
            Assert.Contains("Multi tenant mode enabled, you must provide subdomain.", await bare.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The System Manager removes a tenant from the tenants file; the running server reads the
        /// file again, tells the removal's subscribers (panels, gateways, health issues, tasks) and
        /// refuses the tenant's requests.
        /// </summary>
        [Fact]
        public async Task ARemovedTenantsRequestsAreRefused()
        {
            await using var web = new MultiTenantWebServer("a", "b");
            await AddCustomField(web, "a", "Department");
            var removed = Guid.Empty;
            web.Factory.Services.GetRequiredService<IMultiTenantConfigurationManager>().OnTenantRemove += (_, id) => removed = id;

            var remaining = JArray.Parse(File.ReadAllText(web.TenantsFile));
            remaining.Where(a => (string)a["Name"]! == "b").ToList().ForEach(a => a.Remove());
            File.WriteAllText(web.TenantsFile, remaining.ToString());
            for (var i = 0; i < 600 && removed == Guid.Empty; i++)
                await Task.Delay(100);

            Assert.Equal(web.Tenants["b"], removed);
            var refused = await web.Client("b.localhost").GetAsync("/api/CustomFields");
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("Subdomain provided is not associated to a tenant.", await refused.Content.ReadAsStringAsync());
            Assert.Equal(new[] { "Department" }, await CustomFields(await web.Client("a.localhost").GetAsync("/api/CustomFields")));
        }

        /// <summary>
        /// A tenant the System Manager adds is disabled and has no database yet; the first run
        /// through its own host creates and migrates its database and enables it in the tenants file.
        /// </summary>
        [Fact]
        public async Task ANewTenantsFirstRunThroughItsHostEnablesIt()
        {
            await using var web = new MultiTenantWebServer("a");
            var id = web.Tenants["c"] = Guid.NewGuid();
            var tenants = JArray.Parse(File.ReadAllText(web.TenantsFile));
            tenants.Add(new JObject
            {
                ["Id"] = id, ["Name"] = "c", ["Enabled"] = false, ["EndPoints"] = new JArray("c"),
                ["ConnectionString"] = new NpgsqlConnectionStringBuilder(TestWebServer.Server) { Database = web.Database("c") }.ToString()
            });
            File.WriteAllText(web.TenantsFile, tenants.ToString());
            var manager = web.Factory.Services.GetRequiredService<IMultiTenantConfigurationManager>();
            for (var i = 0; i < 600 && await manager.FindTenant(id) == null; i++)
                await Task.Delay(100);

            var first = await web.Client("c.localhost").PostAsJsonAsync("/api/Customer", new
            {
                Name = "Contoso", ServerAddress = "127.0.0.1", FirstName = "Cy", LastName = "Roe", Username = "cyroe", EmailAddress = "cy@example.com",
                Password = "Secret#2024", PasswordConfirmation = "Secret#2024", TimeZone = "UTC", Language = "en-US", EmailEnableSSL = false,
            });

            Assert.True(first.IsSuccessStatusCode, await first.Content.ReadAsStringAsync());
            Assert.True((bool)JObject.Parse(File.ReadAllText(web.TenantsFile))["Tenants"]!.Single(a => (string)a["Name"]! == "c")["Enabled"]!);
            Assert.Equal(HttpStatusCode.NotFound, (await web.Client("c.localhost").GetAsync("/api/Server/Hostname")).StatusCode);
        }
    }
}
