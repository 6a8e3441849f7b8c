/*
 * Builds a PostgreSQL database for each test that needs one, using a service collection close to
 * the web server's. It migrates the database with the server's migrator and seeds one customer,
 * one partition and one administrator. Create must be used to obtain an instance, because it fills
 * Services and the seeded ids. Controllers are then built from Get and passed through Signed,
 * which sets the HttpContext that both the controller and IHttpContextAccessor see. DisposeAsync
 * disposes the services, clears the Npgsql pools and force-drops the database.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ProtectorNet;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Privileges;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.PanelChangeTracker;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// A tenant database of its own (BACKEND_TEST_DB, default the local server .ci/run starts),
    /// built and migrated by the web server's own services, holding one customer with a partition
    /// and a system administrator signed in by cookie. Controllers are made with these services and
    /// a request that carries the tenant, as the web server hands them one. Dropped on dispose.
    /// </summary>
    public sealed class ConfigDatabase : IAsyncDisposable
    {
        /// <summary>
        /// The connection settings come from BACKEND_TEST_DB when it is set, otherwise from a local
        /// default. Each instance replaces only the Database part.
        /// </summary>
        private static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        /// <summary>The partitions the database context flagged for panel reconfiguration.</summary>
        public sealed class RecordedPanelChanges : IPanelChangeTracker
        {
            /// <summary>
            /// A partition id can appear more than once. ChangesPending is true while any copy
            /// remains, and ClearChanges removes every copy. MarkAsChanged appends under a lock on
            /// the list.
            /// </summary>
            public List<int> Marked { get; } = new();
            public Task MarkAsChanged(Guid tenantId, ITrackablePartition partition) { lock (Marked) Marked.Add(partition.Id); return Task.CompletedTask; }
            public Task<bool> ChangesPending(Guid tenantId, int partitionId) => Task.FromResult(Marked.Contains(partitionId));
            public Task ClearChanges(Guid tenantId, int customerId, int partitionId) { Marked.RemoveAll(a => a == partitionId); return Task.CompletedTask; }
        }

        /// <summary>
        /// 12 hex characters of a new GUID keep each database name distinct. The name is 15 + 12 =
        /// 27 characters, well inside PostgreSQL's 63-character identifier limit.
        /// </summary>
        private readonly string _name = "backend_config_" + Guid.NewGuid().ToString("N")[..12];
        /// <summary>
        /// Null until Create assigns it. An instance made with new alone has no services.
        /// </summary>
        public ServiceProvider Services { get; private set; } = null!;
        /// <summary>
        /// The same instance is registered as IPanelChangeTracker, so a test can read what the
        /// database context marked.
        /// </summary>
        public RecordedPanelChanges PanelChanges { get; } = new();
        public int CustomerId { get; private set; }
        public int PartitionId { get; private set; }
        public int AdministratorId { get; private set; }

        public static async Task<ConfigDatabase> Create()
        {
            var result = new ConfigDatabase();
            // Points the main database connection at this instance's own database name. The
            // migration below runs against that database.
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:MainDatabaseContext"] = new NpgsqlConnectionStringBuilder(Server) { Database = result._name }.ToString()
            }).Build();
            // The registrations cover the tenant database, the Postgres database operations, a
            // local time provider, an in-memory cache, the HTTP context accessor, the privilege
            // cache and the activity factory, which is what the controllers made in these tests
            // resolve.
            result.Services = new ServiceCollection()
                .AddLogging()
                .AddSingleton<IConfiguration>(config)
                .AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre })
                .AddSingleton(new SystemManagerOptions())
                .AddSingleton<IPanelChangeTracker>(result.PanelChanges)
                .AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>()
                .Configure<SSPMultiTenantSettings>(config)
                .AddMultiTenantDatabase()
                .AddPostgresDatabaseOperations()
                .AddLocalTimeProvider()
                .AddInMemoryCacheClient()
                .AddHttpContextAccessor()
                .AddSingleton<IPrivilegeCache>(sp => new LocalPrivilegeCache(sp.GetRequiredService<ITenantDatabaseLocator>(), null!))
                .AddTransient<IAdminActivityFactory, AdminActivityFactory>()
                .BuildServiceProvider();
            // Migrates the database for tenant Guid.Empty, the only tenant these tests use.
            await result.Services.GetRequiredService<IDatabaseMigrator>().PerformMigration(Guid.Empty);

            using var db = await result.Db();
            // The customer is saved on its own first, so its generated Id can be set as CustomerId
            // on the partition and the administrator.
            var customer = new Customer("Test customer", "", new byte[16], new byte[16], new byte[16]) { ServerAddress = "127.0.0.1", ServerPort = 11002 };
            db.Customers.Add(customer);
            await db.SaveChangesAsync();
            var partition = new Partition("Main") { CustomerId = customer.Id };
            var admin = new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { CustomerId = customer.Id };
            db.Partitions.Add(partition);
            db.Administrators.Add(admin);
            await db.SaveChangesAsync();
            (result.CustomerId, result.PartitionId, result.AdministratorId) = (customer.Id, partition.Id, admin.Id);
            // Registers an entry for the seeded administrator in the privilege cache for tenant
            // Guid.Empty, with no partition ids and no privileges, so that lookups for this
            // administrator find one.
            result.Services.GetRequiredService<IPrivilegeCache>().AddOrUpdatePrivileges(Guid.Empty, admin.Id, true, new List<int>(), new List<IPrivilege>());
            return result;
        }

        /// <summary>
        /// Each call returns a new context that the caller must dispose.
        /// </summary>
        public async Task<MainDatabaseContext> Db() =>
            (await Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;

        public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

        /// <summary>Hands a controller the request of the signed-in administrator.</summary>
        public T Signed<T>(T controller) where T : ControllerBase
        {
            // RequestServices is this provider, so anything the controller resolves from the
            // request comes from the test database's services.
            var http = new DefaultHttpContext { RequestServices = Services };
            // The tenant is carried in both the request items and the claims below.
            http.Items["TenantId"] = Guid.Empty;
            // A non-empty authentication type ("Cookies") makes the identity count as
            // authenticated. The claims name the seeded administrator and customer, with the
            // sysadmin role.
            http.User = new ClaimsPrincipal(new ClaimsIdentity(new[]
            {
                new Claim("AdministratorId", AdministratorId.ToString()),
                new Claim("CustomerId", CustomerId.ToString()),
                new Claim("TenantId", Guid.Empty.ToString()),
                new Claim(ClaimTypes.Role, "sysadmin"),
                new Claim(ClaimTypes.Name, "admin"),
            }, "Cookies"));
            // The accessor holds one HttpContext, so the most recent Signed call is the one that
            // services resolving the accessor see.
            Services.GetRequiredService<IHttpContextAccessor>().HttpContext = http;
            controller.ControllerContext = new ControllerContext { HttpContext = http };
            return controller;
        }

        /// <summary>
        /// The steps run in this order so the drop can succeed. Disposing the services closes their
        /// contexts, and clearing the pools releases idle connections to the database. The
        /// connection is then made to the postgres database, because a database cannot be dropped
        /// over a connection to itself, and FORCE ends any sessions still open.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await Services.DisposeAsync();
            NpgsqlConnection.ClearAllPools();
            await using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ToString());
            await conn.OpenAsync();
            await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{_name}\" WITH (FORCE)", conn);
            await drop.ExecuteNonQueryAsync();
        }
    }
}
