using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Backend.Tests.Status;
using Backend.Tests.WebServer;

namespace Backend.Tests.MultiTenancy
{
    /// <summary>
    /// The web server in multi-tenant mode: a tenants file of its own lists enabled tenants, each on a
    /// PostgreSQL database of its own that the server's start creates and migrates, reached by the
    /// endpoint of its name (Host "a.localhost"). The services its other parts will register are
    /// filled as in <see cref="SignedInWebServer"/>, and Cookie signs in a system administrator.
    /// The databases and the file go at the end.
    /// </summary>
    public sealed class MultiTenantWebServer : IAsyncDisposable
    {
        private readonly string _tenantsFile = Path.Combine(Path.GetTempPath(), "backend_tenants_" + Guid.NewGuid().ToString("N")[..12] + ".json");
        public string TenantsFile => _tenantsFile;
        private readonly TestWebServer _server;
        public WebApplicationFactory<App.WebServer.Program> Factory { get; }
        public Dictionary<string, Guid> Tenants { get; } = new();
        public string Cookie { get; }

        public MultiTenantWebServer(params string[] names)
        {
            var records = names.Select(name => new
            {
                Id = Guid.NewGuid(), Name = name, Enabled = true, EndPoints = new[] { name },
                ConnectionString = new NpgsqlConnectionStringBuilder(TestWebServer.Server) { Database = Database(name) }.ToString()
            }).ToList();
            File.WriteAllText(_tenantsFile, JsonSerializer.Serialize(records));
            foreach (var record in records)
                Tenants[record.Name] = record.Id;

            _server = new TestWebServer(Database(names[0]));
            Factory = _server.WithWebHostBuilder(web => web
                .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["MultiTenantMode"] = "true",
                    ["TenantsFile"] = _tenantsFile
                })));

            Cookie = SignedInWebServer.CookieOf(Factory, SignedInWebServer.SysAdmin());
        }

        public string Database(string tenant) => Path.GetFileNameWithoutExtension(_tenantsFile) + "_" + tenant;

        /// <summary>
        /// A client whose requests name the tenant's host, as a browser on a.localhost would.
        /// </summary>
        public HttpClient Client(string host)
        {
            var client = Factory.CreateClient();
            client.DefaultRequestHeaders.Host = host;
            client.DefaultRequestHeaders.Add("Cookie", Cookie);
            return client;
        }

        public async ValueTask DisposeAsync()
        {
            await Factory.DisposeAsync();
            _server.Dispose();
            NpgsqlConnection.ClearAllPools();
            using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(TestWebServer.Server) { Database = "postgres" }.ToString());
            conn.Open();
            foreach (var name in Tenants.Keys)
            {
                using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{Database(name)}\" WITH (FORCE)", conn);
                drop.ExecuteNonQuery();
            }
            File.Delete(_tenantsFile);
        }
    }
}
