/*
 * Tests of the System Manager's tenant endpoints, each over a tenants file in a new temporary
 * folder. Every result is checked twice: once through the API and once through a separately built
 * MultiTenantConfigurationManager that reads the same file. The first test adds a tenant, waits
 * for an Enabled flag written by that other manager to show up, attaches backup settings, then
 * deletes the tenant. The second turns the single site described by a WebServerOptions singleton
 * into the first tenant. It also checks that the web server unit was stopped and started after a
 * recorded count of tool calls, and that a second conversion is refused.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Npgsql;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Config.Common;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.MultiTenant.Deployed;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// The tenants of a multi-tenant server through the tenant service: kept in the tenants file that
    /// the web server's configuration manager reads and writes, a removed tenant's backup settings going with it.
    /// </summary>
    // The conversion stops and starts the web server's unit, as the backup tests' restores do.
    [Collection("System Manager services")]
    public class SystemManagerTenantTests
    {
        /// <summary>
        /// Each call builds a new manager with an empty configuration, MultiTenantMode on and the
        /// given tenants file, so the tests can inspect the file apart from the System Manager
        /// host.
        /// </summary>
        private static MultiTenantConfigurationManager WebServersTenants(string file) => new(new ConfigurationBuilder().Build(),
            Options.Create(new SSPMultiTenantSettings { MultiTenantMode = true, TenantsFile = file }), NullLogger<MultiTenantConfigurationManager>.Instance);

        [Fact]
        public async Task AddsListsAndRemovesATenant()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("sysman-tenants").FullName, "tenants.json");
            // The host's settings point at the temporary file and turn multi-tenant mode on, and a
            // WebServerOptions singleton names PostgreSQL as the database provider.
            using var host = new SystemManagerHost { Settings = { ["MultiTenantMode"] = "true", ["TenantsFile"] = file },
                Services = services => services.AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre }) };
            using var client = await host.SignedIn();

            // The connection string reuses the test web server's connection with the database set
            // to "north"; the remaining lists are sent empty.
            var added = await client.PostAsJsonAsync("/api/tenant", new
            {
                Name = "North Site", ConnectionString = new NpgsqlConnectionStringBuilder(Backend.Tests.WebServer.TestWebServer.Server) { Database = "north" }.ToString(),
                EndPoints = new[] { "North Site-1" }, PanelMACs = Array.Empty<string>(), RENBELIXIntgIds = Array.Empty<string>()
            });
            // Only an OK response carries the new tenant's id as a JSON Guid body.
            Assert.Equal(HttpStatusCode.OK, added.StatusCode);
            var id = await added.Content.ReadFromJsonAsync<Guid>();
            var tenant = Assert.Single(JArray.Parse(await client.GetStringAsync("/api/tenant")));
            // The endpoint "North Site-1" comes back as "northsite1", lowercased with the space
            // and hyphen dropped.
            Assert.Equal(new[] { "northsite1" }, tenant["endPoints"].Select(a => (string)a));
            // The tenant is also in the file, as read by a manager independent of the host.
            Assert.Equal("North Site", (await WebServersTenants(file).FindTenant(id)).Name);

            // The web server enables the tenant at its first run; the System Manager reads the file again.
            var webServers = WebServersTenants(file);
            (await webServers.FindTenant(id)).Enabled = true;
            // Saving from the second manager rewrites the shared file, which the host only sees if
            // it reads the file again.
            await webServers.Save();
            // Polls up to 600 times at 100 ms, about a minute, for the host's listing to report
            // the tenant as enabled.
            for (var i = 0; i < 600 && !(bool)JArray.Parse(await client.GetStringAsync("/api/tenant"))[0]["enabled"]; i++)
                await Task.Delay(100);
            Assert.True((bool)JArray.Parse(await client.GetStringAsync("/api/tenant"))[0]["enabled"]);

            // Backup settings are posted as form fields under the tenant's id.
            var settings = await client.PostAsync($"/api/BackupSettings/{id}", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["OutputFolder"] = Directory.CreateTempSubdirectory("sysman-backups").FullName,
                ["BackupInterval"] = "Daily",
                ["SelectedTime"] = "2026-01-01T07:05:00",
            }));
            Assert.Equal(HttpStatusCode.OK, settings.StatusCode);
            // The Daily interval and the time of day 07:05 taken from SelectedTime come back
            // together in the tenant info as "Daily at 07:05".
            Assert.Equal("Daily at 07:05", (string)JObject.Parse(await client.GetStringAsync($"/api/tenant/{id}/Info"))["backupSchedule"]);

            // A delete must remove the tenant from the API listing and from the file.
            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/tenant/{id}")).StatusCode);
            Assert.Empty(JArray.Parse(await client.GetStringAsync("/api/tenant")));
            Assert.Null(await WebServersTenants(file).FindTenant(id));
            // The backup scheduler drops the removed tenant's settings.
            Assert.False(File.Exists(Path.Combine(new DeployedPathLocator().SysManagerConfigPath, $"{id}.settings")));
        }

        [Fact]
        public async Task ConvertsTheSingleSiteIntoItsFirstTenant()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("sysman-tenants").FullName, "tenants.json");
            // The database comes from BACKEND_TEST_DB or a local default, always with the database
            // name "sysman_no_site".
            var site = new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre, ConnectionString =
                new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("BACKEND_TEST_DB") ?? "Host=127.0.0.1;Username=postgres;Password=postgres") { Database = "sysman_no_site" }.ToString() };
            using var host = new SystemManagerHost { Settings = { ["TenantsFile"] = file }, Services = services => services.AddSingleton(site) };
            using var client = await host.SignedIn();

            // Tool calls are counted first, so the restart check only looks at calls made by this
            // conversion.
            var before = host.ToolCalls().Length;
            var enabled = await client.PostAsync("/api/tenant/enable", null);
            Assert.Equal(HttpStatusCode.OK, enabled.StatusCode);
            var id = await enabled.Content.ReadFromJsonAsync<Guid>();
            var tenant = Assert.Single(JArray.Parse(await client.GetStringAsync("/api/tenant")));
            Assert.Equal(id, (Guid)tenant["id"]);
            Assert.Equal(site.ConnectionString, (string)tenant["connectionString"]);
            // The converted site gets the single endpoint "tenant" and keeps the site's connection
            // string.
            Assert.Equal(new[] { "tenant" }, tenant["endPoints"].Select(a => (string)a));
            // The web server, stopped for the conversion and started again, reads its tenants from the file.
            Assert.True(new MultiTenantConfigurationManager(new ConfigurationBuilder().Build(), Options.Create(new SSPMultiTenantSettings { TenantsFile = file }),
                NullLogger<MultiTenantConfigurationManager>.Instance).MultiTenantMode);
            // Checks that the recorded tool calls after the count include a stop and a start of
            // the web server unit.
            Assert.True(await host.WebServerStoppedAndStartedSince(before));
            // Once the server is multi-tenant, a second conversion is refused with BadRequest.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/tenant/enable", null)).StatusCode);
            // The new tenant's settings file sits in the shared System Manager config folder, so
            // it is removed here rather than left for later runs.
            File.Delete(Path.Combine(new DeployedPathLocator().SysManagerConfigPath, $"{id}.settings"));
        }
    }
}
