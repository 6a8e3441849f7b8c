/*
 * Checks administrator rights against a real PostgreSQL database created fresh for each test.
 * OnOwnDatabase registers the services, migrates a uniquely named database, passes the provider
 * and the context to the test, and drops the database in finally, even when the test throws. Each
 * test seeds customers, partitions, administrators and privileges through the context, then asks
 * for a result: the authorization service (through a session from BuildAdminSession and the scoped
 * privilege cache), InclusivePartitionAdd, or the permission migrator. Results are returned out of
 * the lambda and asserted after the drop; a few checks run inside it.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ProtectorNet;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI;
using ProtectorNet.WebServices;

namespace Backend.Tests.Auth
{
    /// <summary>
    /// An administrator's rights as the sign-in services (AddHCAuth, the policy handlers) keep them: the privileges of their security groups, loaded into the privilege cache when the
    /// session is made, decide the partition-permission policies; a tenant's legacy per-partition
    /// rights move to the privileges of the declared permissions. Each test works on a PostgreSQL
    /// database of its own (BACKEND_TEST_DB) and drops it.
    /// </summary>
    public class AdministratorPrivilegeTests
    {
        /// <summary>
        /// A server-level connection string with no database. Each test sets its own database name
        /// on it, and BACKEND_TEST_DB overrides the local default.
        /// </summary>
        private static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        /// <summary>
        /// Reports no pending changes for any partition and records nothing.
        /// </summary>
        private sealed class NoPanelChanges : IPanelChangeTracker
        {
            public Task MarkAsChanged(Guid tenantId, ITrackablePartition partition) => Task.CompletedTask;
            public Task<bool> ChangesPending(Guid tenantId, int partitionId) => Task.FromResult(false);
            public Task ClearChanges(Guid tenantId, int customerId, int partitionId) => Task.CompletedTask;
        }

        /// <summary>
        /// Discards every group message.
        /// </summary>
        private sealed class NoRealtime : IRealtimeCommunicator
        {
            public Task SendGroup(Guid tenantId, string groupId, string method, params object[] args) => Task.CompletedTask;
        }

        /// <summary>
        /// The services as the web server registers them (its tenant, the PostgreSQL database
        /// operations and migrator, AddHCAuth, the cookie scheme and the policies with their
        /// handlers) on a migrated database of its own. The panel change tracker and the realtime
        /// sender stand in while the web server registers none.
        /// </summary>
        private static async Task<T> OnOwnDatabase<T>(Func<IServiceProvider, MainDatabaseContext, Task<T>> test)
        {
            // Twelve hex characters of a new GUID in N format (no hyphens) give each test its own
            // database name, so tests can run in parallel.
            var name = "backend_signin_" + Guid.NewGuid().ToString("N")[..12];
            try
            {
                var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["ConnectionStrings:MainDatabaseContext"] = new NpgsqlConnectionStringBuilder(Server) { Database = name }.ToString()
                }).Build();
                var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(config)
                    .AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre }).AddSingleton(new SystemManagerOptions())
                    .AddSingleton<IPanelChangeTracker, NoPanelChanges>()
                    .AddTransient<IRealtimeCommunicator, NoRealtime>()
                    .AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>()
                    .Configure<SSPMultiTenantSettings>(config)
                    .AddMultiTenantDatabase().AddPostgresDatabaseOperations()
                    .AddHCAuth()
                    .AddSingleton<IAuthorizationPolicyProvider, CustomAuthorizationPolicyProvider>()
                    .AddSingleton<IAuthorizationHandler, RequiresAccessToAnyPartitionHandler>();
                // The cookie scheme is the default, so the principals built below are authorized
                // against it.
                services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie();
                services.AddAuthorization();
                using var sp = services.BuildServiceProvider();
                // Migrates and then locates the database of the tenant with the empty GUID; every
                // test seeds and reads that one tenant.
                await sp.GetRequiredService<IDatabaseMigrator>().PerformMigration(Guid.Empty);
                using var db = await sp.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
                return await test(sp, db!);
            }
            finally
            {
                // Clears pooled connections first so that none still holds the database open when
                // it is dropped.
                NpgsqlConnection.ClearAllPools();
                // The connection goes to the postgres database, because a database cannot be
                // dropped while connected to it.
                await using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ToString());
                await conn.OpenAsync();
                // WITH (FORCE) ends any remaining sessions on the database, and IF EXISTS keeps
                // the drop from failing when creation never got that far.
                await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", conn);
                await drop.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// The username serves as both first name and login name, and it also builds the e-mail
        /// address.
        /// </summary>
        private static Administrator NewAdministrator(Customer customer, string username) =>
            new(username, "Lee", username, username + "@example.com", false) { Customer = customer, Language = "en-US" };

        [Fact]
        public async Task SecurityGroupPrivilegesDecideThePartitionPolicies()
        {
            var (viewAdmins, addAdmins, viewInOtherGroup) = await OnOwnDatabase(async (sp, db) =>
            {
                var customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" };
                var partition = new Partition("Main") { Customer = customer };
                var group = new SecurityGroup { Name = "Front desk", Customer = customer, CreatedOn = DateTime.UtcNow };
                var ann = NewAdministrator(customer, "ann");
                var bob = NewAdministrator(customer, "bob");
                db.AddRange(customer, partition, group, ann, bob);
                // The first save assigns the ids that the group link and the partition privilege
                // below depend on.
                await db.SaveChangesAsync();
                // Only the first administrator joins the group; the second holds no privileges at
                // all.
                db.Add(new SecurityGroupAdministrator { Administrator = ann, SecurityGroup = group });
                db.Add(Privilege.PartitionAllow(Permissions.View_Administrators, group, partition.Id));
                await db.SaveChangesAsync();

                using var scope = sp.CreateScope();
                var privilegeCache = scope.ServiceProvider.GetRequiredService<IPrivilegeCache>();
                var authorization = scope.ServiceProvider.GetRequiredService<IAuthorizationService>();
                // Builds a fresh session for each call and authorizes it against the policy that
                // the attribute builds for the permission.
                async Task<bool> Allowed(Administrator admin, Permissions permission)
                {
                    var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
                    var identity = await context.BuildAdminSession(db, privilegeCache, Guid.Empty, admin);
                    var policy = new RequiresAccessToAnyPartitionAttribute(permission).Policy;
                    return (await authorization.AuthorizeAsync(new ClaimsPrincipal(identity), policy)).Succeeded;
                }
                // Expected (true, false, false): View through the group's privilege on the
                // partition, no Add_Administrators granted, and nothing for an administrator
                // outside the group.
                return (await Allowed(ann, Permissions.View_Administrators), await Allowed(ann, Permissions.Add_Administrators),
                    await Allowed(bob, Permissions.View_Administrators));
            });

            Assert.True(viewAdmins);
            Assert.False(addAdmins);
            Assert.False(viewInOtherGroup);
        }

        /// <summary>
        /// An administrator who may add sites to a partition but holds their other site rights only
        /// site by site is given those rights on the site they add.
        /// </summary>
        [Fact]
        public async Task NewSiteGetsTheCreatorsSiteBySiteRights()
        {
            var rights = await OnOwnDatabase(async (sp, db) =>
            {
                var customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" };
                var partition = new Partition("Main") { Customer = customer };
                var ann = NewAdministrator(customer, "ann");
                // Turns on the behaviour that InclusivePartitionAdd acts on for this
                // administrator.
                ann.InclusivePermissionAdd = true;
                var hall = new Site("Hall", null, "UTC") { Customer = customer, Partition = partition };
                db.AddRange(customer, partition, ann, hall);
                await db.SaveChangesAsync();
                // Add_Sites is held both globally and for the partition: each right is still given once.
                db.AddRange(Privilege.PartitionAllow(Permissions.Add_Sites, ann, partition.Id), Privilege.GlobalAllow(Permissions.Add_Sites, ann),
                    Privilege.ActorAllow(Permissions.View_Sites, ann, partition.Id, hall.Id));
                var annex = new Site("Annex", null, "UTC") { Customer = customer, Partition = partition };
                db.Add(annex);
                // The new site is saved before the call so it has the id that the copied
                // privileges refer to.
                await db.SaveChangesAsync();

                using var scope = sp.CreateScope();
                var privilegeCache = scope.ServiceProvider.GetRequiredService<IPrivilegeCache>();
                var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
                var identity = await context.BuildAdminSession(db, privilegeCache, Guid.Empty, ann);
                var session = HCCustomSession.FromClaims(new ClaimsPrincipal(identity), context.Request, privilegeCache);

                // Gives the creator's site-by-site rights on the new site. Add_Sites, held for the
                // partition and globally, is not one of them.
                await db.InclusivePartitionAdd(session, privilegeCache, Permissions.Add_Sites, partition.Id, annex);

                // Site by site rights give no partition: the partition list is empty, not an error.
                Assert.Empty(await db.Partitions.FilterPartitionByPermission(session, Permissions.View_Sites).ToListAsync());

                // Reads back every privilege this administrator holds on the new site.
                return await db.Privileges.AsNoTracking().Where(e => e.AdministratorId == ann.Id && e.ActorId == annex.Id)
                    .Select(e => e.PermissionId).ToListAsync();
            });

            // Exactly one right: View_Sites, copied from Hall. Add_Sites is not written as a site
            // right, even though it is held twice.
            Assert.Equal([nameof(Permissions.View_Sites)], rights);
        }

        [Fact]
        public async Task LegacyPartitionRightsBecomePrivilegesOfDeclaredPermissions()
        {
            var (privileges, legacyLeft) = await OnOwnDatabase(async (sp, db) =>
            {
                var customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" };
                var partition = new Partition("Main") { Customer = customer };
                var ann = NewAdministrator(customer, "ann");
                var bob = NewAdministrator(customer, "bob");
                db.AddRange(customer, partition, ann, bob);
                await db.SaveChangesAsync();
                // Three legacy rows on the partition: Manage_Users for the second administrator,
                // and Manage_APB and Manage_Teleporters for the first.
                db.AddRange(
                    new AdministratorPartitionPrivilege { AdministratorId = bob.Id, PartitionId = partition.Id, Permission = "Manage_Users" },
                    new AdministratorPartitionPrivilege { AdministratorId = ann.Id, PartitionId = partition.Id, Permission = "Manage_APB" },
                    new AdministratorPartitionPrivilege { AdministratorId = ann.Id, PartitionId = partition.Id, Permission = "Manage_Teleporters" });
                await db.SaveChangesAsync();

                await sp.GetRequiredService<IPermissionMigrator>().Migrate(Guid.Empty);
                // "Manage_Users" lists Delete_Users twice; one privilege is stored.
                Assert.Equal(1, await db.Privileges.CountAsync(e => e.AdministratorId == bob.Id && e.PermissionId == nameof(Permissions.Delete_Users)));

                var rows = await db.Privileges.AsNoTracking().Where(e => e.AdministratorId == ann.Id)
                    .Select(e => new { e.PermissionId, e.PartitionId, e.Allow }).ToListAsync();
                var left = await db.AdministratorPartitionPrivileges.AsNoTracking().Select(e => e.Permission).ToListAsync();
                // Each privilege becomes a tuple of permission id, whether it is on the test's
                // partition, and whether it allows.
                return (rows.Select(e => (e.PermissionId, e.PartitionId == partition.Id, e.Allow)).ToList(), left);
            });

            // Manage_APB becomes one allowing privilege, Manage_Users_AntiPassback, on the same
            // partition. Manage_Teleporters yields none.
            Assert.Equal([(nameof(Permissions.Manage_Users_AntiPassback), true, true)], privileges);
            // A name that maps to nothing stays for a later run.
            Assert.Equal(["Manage_Teleporters"], legacyLeft);
        }
    }
}
