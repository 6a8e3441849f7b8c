/*
 * Builds a service provider with the multi-tenant database and PostgreSQL operations against a
 * fresh database, migrates it and adds one customer. One AuthConfigManager loads the tenant
 * Guid.Empty, gets the defaults, changes them and saves them. A second manager then loads the same
 * tenant and must see the changes, while the customer's AUKey column must not hold the OAuth
 * secret as plain text. The finally block drops the database whatever the outcome.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Npgsql;
using ProtectorNet;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.PanelChangeTracker;

namespace Backend.Tests.Auth
{
    /// <summary>
    /// A tenant's sign-in settings live encrypted on its customer row: a tenant without them gets
    /// the defaults, and settings saved are what the next load finds. Works on its own PostgreSQL
    /// database (BACKEND_TEST_DB) and drops it.
    /// </summary>
    public class AuthConfigManagerTests
    {
        /// <summary>
        /// Only the server connection; each run adds its own database name to it.
        /// </summary>
        private static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        /// <summary>
        /// A no-op IPanelChangeTracker that records nothing and always reports no pending changes.
        /// It is registered in the service collection built below.
        /// </summary>
        private sealed class NoPanelChanges : IPanelChangeTracker
        {
            public Task MarkAsChanged(Guid tenantId, ITrackablePartition partition) => Task.CompletedTask;
            public Task<bool> ChangesPending(Guid tenantId, int partitionId) => Task.FromResult(false);
            public Task ClearChanges(Guid tenantId, int customerId, int partitionId) => Task.CompletedTask;
        }

        [Fact]
        public async Task SettingsSavedEncryptedAreReadBackOnTheNextLoad()
        {
            // A unique name per run: backend_auth_ followed by the first 12 hex digits of a new
            // Guid, so that parallel runs do not share a database.
            var name = "backend_auth_" + Guid.NewGuid().ToString("N")[..12];
            try
            {
                var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["ConnectionStrings:MainDatabaseContext"] = new NpgsqlConnectionStringBuilder(Server) { Database = name }.ToString()
                }).Build();
                // SSPMultiTenantSettings is bound from the same in-memory configuration that holds
                // the connection string.
                using var sp = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(config)
                    .AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre }).AddSingleton(new SystemManagerOptions())
                    .AddSingleton<IPanelChangeTracker, NoPanelChanges>()
                    .AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>()
                    .Configure<SSPMultiTenantSettings>(config)
                    .AddMultiTenantDatabase().AddPostgresDatabaseOperations()
                    .BuildServiceProvider();
                // Migration runs before any row is written, since the customer insert below needs
                // the schema.
                await sp.GetRequiredService<IDatabaseMigrator>().PerformMigration(Guid.Empty);
                var locator = sp.GetRequiredService<ITenantDatabaseLocator>();
                using (var db = await locator.LocateDatabase(Guid.Empty))
                {
                    // Exactly one customer row is added, which SingleAsync reads back later.
                    db!.Customers.Add(new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" });
                    await db.SaveChangesAsync();
                }
                var scopes = sp.GetRequiredService<IServiceScopeFactory>();

                var manager = new AuthConfigManager(scopes, NullLogger<AuthConfigManager>.Instance);
                // With no settings saved yet, the loaded config is the default one, whose
                // prohibited list includes "password".
                await manager.LoadTenant(Guid.Empty);
                Assert.True(manager.TryGetConfig(Guid.Empty, out var defaults));
                Assert.Contains("password", defaults.Local.ProhibitedPasswords);

                // The default object itself is edited and saved, so the update carries every
                // default value plus the two changes.
                defaults.EnableInvitations = false;
                defaults.OAuth.Add(new OAuthConfig { Id = "google", Name = "Google", Enabled = true, ClientSecret = "s3cret" });
                await manager.UpdateTenant(Guid.Empty, defaults);

                using (var db = await locator.LocateDatabase(Guid.Empty))
                    Assert.DoesNotContain("s3cret", (await db!.Customers.SingleAsync()).AUKey);
                // A second manager has nothing loaded in memory, so whatever it finds comes from
                // the database row.
                var next = new AuthConfigManager(scopes, NullLogger<AuthConfigManager>.Instance);
                await next.LoadTenant(Guid.Empty);
                Assert.True(next.TryGetConfig(Guid.Empty, out var loaded));
                Assert.False(loaded.EnableInvitations);
                Assert.Equal("s3cret", Assert.Single(loaded.OAuth).ClientSecret);
            }
            finally
            {
                // Pooled connections to the test database are closed first. WITH (FORCE) ends any
                // other sessions, so the drop does not fail on open connections.
                NpgsqlConnection.ClearAllPools();
                // The drop runs from the postgres database because PostgreSQL cannot drop the
                // database a connection is using.
                await using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ToString());
                await conn.OpenAsync();
                await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", conn);
                await drop.ExecuteNonQueryAsync();
            }
        }
    }
}
