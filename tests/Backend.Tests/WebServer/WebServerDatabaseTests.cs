using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.PanelChangeTracker;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// The web server's own services (its tenants, tenant database locator and PostgreSQL
    /// migrator, as Startup registers them) bring a fresh database of its connection string up to
    /// date. The test works on its own database and drops it.
    /// </summary>
    public class WebServerDatabaseTests
    {
        private static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        private sealed class NoPanelChanges : IPanelChangeTracker
        {
            public Task MarkAsChanged(Guid tenantId, ITrackablePartition partition) => Task.CompletedTask;
            public Task<bool> ChangesPending(Guid tenantId, int partitionId) => Task.FromResult(false);
            public Task ClearChanges(Guid tenantId, int customerId, int partitionId) => Task.CompletedTask;
        }

        [Fact]
        public async Task ItsTenantDatabaseIsCreatedAndMigrated()
        {
            var name = "backend_web_" + Guid.NewGuid().ToString("N")[..12];
            try
            {
                // The path locator finds no installed settings file under the test host, so the
                // provider the file would give is set here, as is the test's database.
                using var factory = new WebApplicationFactory<App.WebServer.Program>().WithWebHostBuilder(web => web
                    .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
                    {
                        ["ConnectionStrings:MainDatabaseContext"] = new NpgsqlConnectionStringBuilder(Server) { Database = name }.ToString()
                    }))
                    .ConfigureTestServices(services => services
                        .AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre })
                        .AddSingleton<IPanelChangeTracker, NoPanelChanges>()));
                var migrator = factory.Services.GetRequiredService<IDatabaseMigrator>();

                Assert.Equal(MigrationMode.FreshStart, await migrator.PerformMigration(Guid.Empty));
                Assert.Equal(MigrationMode.UpToDate, await migrator.PerformMigration(Guid.Empty));
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                await using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ToString());
                await conn.OpenAsync();
                await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", conn);
                await drop.ExecuteNonQueryAsync();
            }
        }
    }
}
