using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Npgsql;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.PanelChangeTracker;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// The web server as its Program starts it, on a PostgreSQL database of its own on the server of
    /// BACKEND_TEST_DB (default the local server .ci/run starts). Its start creates and migrates that
    /// database; the server that made up the name drops it when disposed. The path locator finds no
    /// installed settings file under the test host, so the provider the file would give is set here;
    /// a panel change tracker that records nothing stands in while the web server registers none.
    /// </summary>
    public sealed class TestWebServer : WebApplicationFactory<App.WebServer.Program>
    {
        public static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        private readonly bool _ownsDatabase;

        public string Database { get; }

        public TestWebServer() : this("backend_web_" + Guid.NewGuid().ToString("N")[..12])
        {
            _ownsDatabase = true;
        }

        /// <summary>
        /// A later start on the database of another server (which drops it).
        /// </summary>
        public TestWebServer(string database)
        {
            Database = database;
        }

        private sealed class NoPanelChanges : IPanelChangeTracker
        {
            public Task MarkAsChanged(Guid tenantId, ITrackablePartition partition) => Task.CompletedTask;
            public Task<bool> ChangesPending(Guid tenantId, int partitionId) => Task.FromResult(false);
            public Task ClearChanges(Guid tenantId, int customerId, int partitionId) => Task.CompletedTask;
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder
                .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["ConnectionStrings:MainDatabaseContext"] = new NpgsqlConnectionStringBuilder(Server) { Database = Database }.ToString()
                }))
                .ConfigureTestServices(services =>
                {
                    services.AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre });
                    services.TryAddSingleton<IPanelChangeTracker, NoPanelChanges>();
                });
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing || !_ownsDatabase)
                return;
            NpgsqlConnection.ClearAllPools();
            using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ToString());
            conn.Open();
            using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{Database}\" WITH (FORCE)", conn);
            drop.ExecuteNonQuery();
        }
    }
}
