/*
 * Runs the single-tenant database stack against a real PostgreSQL server. WithDatabaseAsync hands
 * each test a fresh database name and force-drops that database afterwards, even when the test
 * throws. Start builds a service provider from the same DI extensions the web server uses, with
 * the connection string pointed at that database and a no-op panel change tracker. Each test calls
 * PerformMigration first. It then checks the migration outcome, reads through the tenant locator's
 * context or calls the SQL operations on that context's connection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ProtectorNet;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.PanelChangeTracker;

namespace Backend.Tests.Database
{
    /// <summary>
    /// A single-tenant server's database on PostgreSQL (BACKEND_TEST_DB, default the local server
    /// .ci/run starts), built the way the web server builds it: tenants, locator, operations and
    /// migrator from their own DI extensions. Each test works on its own database and drops it.
    /// </summary>
    public class TenantDatabaseTests
    {
        /// <summary>
        /// BACKEND_TEST_DB overrides the whole connection string. Start and the cleanup only swap
        /// its Database part.
        /// </summary>
        private static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        /// <summary>
        /// A tracker that records nothing and never reports pending changes, so services depending
        /// on IPanelChangeTracker can be resolved without tracking infrastructure.
        /// </summary>
        private sealed class NoPanelChanges : IPanelChangeTracker
        {
            public Task MarkAsChanged(Guid tenantId, ITrackablePartition partition) => Task.CompletedTask;
            public Task<bool> ChangesPending(Guid tenantId, int partitionId) => Task.FromResult(false);
            public Task ClearChanges(Guid tenantId, int customerId, int partitionId) => Task.CompletedTask;
        }

        /// <summary>
        /// The returned provider owns the services and must be disposed by the caller.
        /// TheNextStartFindsItUpToDate disposes one provider before starting the next on the same
        /// database.
        /// </summary>
        private static ServiceProvider Start(string database)
        {
            // The connection string is supplied under ConnectionStrings:MainDatabaseContext with
            // Database set to the per-test name. The same configuration is then bound to
            // SSPMultiTenantSettings.
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:MainDatabaseContext"] = new NpgsqlConnectionStringBuilder(Server) { Database = database }.ToString()
            }).Build();
            var services = new ServiceCollection()
                .AddLogging()
                .AddSingleton<IConfiguration>(config)
                .AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre })
                .AddSingleton(new SystemManagerOptions())
                .AddSingleton<IPanelChangeTracker, NoPanelChanges>()
                .AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>()
                .Configure<SSPMultiTenantSettings>(config)
                .AddMultiTenantDatabase()
                .AddPostgresDatabaseOperations();
            return services.BuildServiceProvider();
        }

        private static async Task WithDatabaseAsync(Func<string, Task> test)
        {
            // The "N" format gives 32 hex digits without hyphens, and the first 12 are kept. That
            // yields a name like backend_test_ followed by 12 hex characters, unique per run.
            var name = "backend_test_" + Guid.NewGuid().ToString("N")[..12];
            try { await test(name); }
            finally
            {
                // Clearing the pools releases connections the test left open to its database. WITH
                // (FORCE) ends any sessions still attached, so the drop does not fail on them.
                NpgsqlConnection.ClearAllPools();
                // The cleanup connects to the "postgres" database because PostgreSQL cannot drop
                // the database a session is connected to.
                await using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ToString());
                await conn.OpenAsync();
                // IF EXISTS keeps the cleanup from failing when the test threw before the migrator
                // created the database.
                await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", conn);
                await drop.ExecuteNonQueryAsync();
            }
        }

        [Fact]
        public Task AFreshTenantDatabaseIsCreatedAndMigrated() => WithDatabaseAsync(async name =>
        {
            using var sp = Start(name);

            // Against a database that does not exist yet, the migrator reports FreshStart.
            Assert.Equal(MigrationMode.FreshStart, await sp.GetRequiredService<IDatabaseMigrator>().PerformMigration(Guid.Empty));

            using var db = await sp.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // After the fresh start no migration is pending, and no customers or status devices
            // are seeded.
            Assert.Empty(await db!.Database.GetPendingMigrationsAsync());
            Assert.Equal(0, await db.Customers.CountAsync());
            Assert.Equal(0, await db.StatusDevices.CountAsync());
        });

        [Fact]
        public Task TheNextStartFindsItUpToDate() => WithDatabaseAsync(async name =>
        {
            // The first provider is disposed before the second is built, so the second start sees
            // only what the first migration persisted.
            using (var first = Start(name))
                await first.GetRequiredService<IDatabaseMigrator>().PerformMigration(Guid.Empty);

            using var next = Start(name);
            Assert.Equal(MigrationMode.UpToDate, await next.GetRequiredService<IDatabaseMigrator>().PerformMigration(Guid.Empty));
        });

        [Fact]
        public Task AnOperationsQueryReturnsRowsWrittenThroughTheContext() => WithDatabaseAsync(async name =>
        {
            using var sp = Start(name);
            await sp.GetRequiredService<IDatabaseMigrator>().PerformMigration(Guid.Empty);
            using var db = await sp.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" };
            db!.Customers.Add(customer);
            await db.SaveChangesAsync();

            // The operations query runs on the context's own DbConnection, so this checks that
            // hand-written SQL and EF mappings agree on the customer table.
            var found = await sp.GetRequiredService<IDatabaseOperations>().QueryCustomer(db.Database.GetDbConnection(), customer.Id);

            Assert.Equal("Northwind", found.Name);
        });

        /// <summary>
        /// The user belongs to both Staff and Visitors, and Staff already holds the reader. Adding
        /// the reader to Visitors is therefore expected to report Staff as the conflict, while
        /// checking Staff against itself reports nothing.
        /// </summary>
        [Fact]
        public Task GivingAGroupAReaderOfAnotherGroupOfItsUsersIsAConflict() => WithDatabaseAsync(async name =>
        {
            using var sp = Start(name);
            await sp.GetRequiredService<IDatabaseMigrator>().PerformMigration(Guid.Empty);
            using var db = await sp.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" };
            var partition = new Partition { Name = "Main", Customer = customer };
            var site = new Site("HQ", "", "UTC") { Customer = customer, Partition = partition };
            var panel = new DoorPanel { Name = "Lobby", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition, Site = site };
            var reader = new Reader { Name = "Front", IndexOnPanel = 0, ParentPanel = panel, Customer = customer };
            var hours = new UserTimeZone("Office hours") { Partition = partition };
            var holidays = new HolidayUserGroup(0, "Holidays") { Partition = partition };
            var level = new SecurityLevel { Name = "Normal", Customer = customer };
            db!.AddRange(customer, partition, site, panel, reader, hours, holidays, level);
            // The first save assigns holidays.Id, which is set by value as HolidayTimeZoneGroupId
            // on both groups below. Before the save that id would still be 0.
            await db.SaveChangesAsync();
            var user = new User { FirstName = "Ann", LastName = "Lee", Customer = customer, SecurityLevel = level };
            var staff = new AccessPrivilegeGroup { Name = "Staff", Partition = partition, HolidayTimeZoneGroupId = holidays.Id };
            var visitors = new AccessPrivilegeGroup { Name = "Visitors", Partition = partition, HolidayTimeZoneGroupId = holidays.Id };
            db.AddRange(user, staff, visitors);
            await db.SaveChangesAsync();
            db.Add(new APGReaderAssignment { AccessPrivilegeGroup = staff, Reader = reader, UserTimeZone = hours });
            db.Add(new AccessPrivilegeGroupUsers { AccessPrivilegeGroup = staff, User = user });
            db.Add(new AccessPrivilegeGroupUsers { AccessPrivilegeGroup = visitors, User = user });
            await db.SaveChangesAsync();
            var operations = sp.GetRequiredService<IDatabaseOperations>();

            // The arguments are the reader being assigned and the group it would be given to. The
            // result lists the groups that conflict through shared users.
            var conflicts = await operations.QueryReaderToAPGValidityCheck(db.Database.GetDbConnection(), reader.Id, visitors.Id);

            Assert.Equal("Staff", Assert.Single(conflicts).Name);
            Assert.Empty(await operations.QueryReaderToAPGValidityCheck(db.Database.GetDbConnection(), reader.Id, staff.Id));
        });
    }
}
