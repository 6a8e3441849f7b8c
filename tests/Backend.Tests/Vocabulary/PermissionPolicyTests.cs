using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebServices;

namespace Backend.Tests.Vocabulary
{
    /// <summary>
    /// The partition permission requirement is checked by its handler against the privilege cache,
    /// through the real authorization service.
    /// </summary>
    public class PermissionPolicyTests
    {
        private static readonly Guid Tenant = Guid.NewGuid();

        /// <summary>Administrator 5 holds View_Sites in partition 1, nothing else.</summary>
        private class Privileges : IPrivilegeCache
        {
            public Task<IEnumerable<int>> GetPartitionsWithPermission(Guid tenantId, int administratorId, Permissions permission)
                => Task.FromResult<IEnumerable<int>>(tenantId == Tenant && administratorId == 5 && permission == Permissions.View_Sites ? [1] : []);
            public bool CheckAdministratorActorPriviledges(Guid tenantId, int administratorId) => false;
            public Task<IEnumerable<int>> GetPartitions(Guid tenantId, int administratorId) => throw new NotSupportedException();
            public IEnumerable<IPrivilege> GetPrivileges(Guid tenantId, int administratorId) => throw new NotSupportedException();
            public IEnumerable<int> GetSecurityGroups(Guid tenantId, int administratorId) => throw new NotSupportedException();
            public IReadOnlyDictionary<Permissions, PermissionDetails> GetComputedPrivileges(Guid tenantId, int administratorId) => throw new NotSupportedException();
            public void AddOrUpdatePrivileges(Guid tenantId, int administratorId, bool systemAdmin, IEnumerable<int> securityGroups, IEnumerable<IPrivilege> privileges) => throw new NotSupportedException();
            public void UpdatePrivileges(Guid tenantId, int administratorId, bool? systemAdmin, IEnumerable<int> securityGroups, IEnumerable<IPrivilege> privileges) => throw new NotSupportedException();
            public Task UpdateAdmin(Guid tenantId, int adminId) => throw new NotSupportedException();
        }

        private static IAuthorizationService Authorization()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddAuthorization();
            services.AddSingleton<IAuthorizationHandler, RequiresAccessToAnyPartitionHandler>();
            services.AddSingleton<IAuthorizationHandler, RequiresSysAdminHandler>();
            services.AddSingleton<IPrivilegeCache, Privileges>();
            return services.BuildServiceProvider().GetRequiredService<IAuthorizationService>();
        }

        private static ClaimsPrincipal Admin(int? id, string role = null)
        {
            var claims = new List<Claim> { new("TenantId", Tenant.ToString()) };
            if (id.HasValue) claims.Add(new("AdministratorId", id.Value.ToString()));
            if (role != null) claims.Add(new(ClaimTypes.Role, role));
            return new ClaimsPrincipal(new ClaimsIdentity(claims, "Cookies"));
        }

        private static IAuthorizationRequirement[] Needs(Permissions permission) => [new RequiresAccessToAnyPartitionRequirement(permission)];

        [Fact]
        public async Task PermissionNeedsThePrivilegeInSomePartition()
        {
            var authorization = Authorization();

            Assert.True((await authorization.AuthorizeAsync(Admin(5), null, Needs(Permissions.View_Sites))).Succeeded);
            Assert.False((await authorization.AuthorizeAsync(Admin(6), null, Needs(Permissions.View_Sites))).Succeeded);
            Assert.False((await authorization.AuthorizeAsync(Admin(5), null, Needs(Permissions.Add_Sites))).Succeeded);
            Assert.False((await authorization.AuthorizeAsync(Admin(null), null, Needs(Permissions.View_Sites))).Succeeded);
            Assert.True((await authorization.AuthorizeAsync(Admin(6, "sysadmin"), null, Needs(Permissions.Add_Sites))).Succeeded);
        }

        [Fact]
        public async Task SysAdminRequirementRefusesOtherAdministrators()
        {
            var authorization = Authorization();
            IAuthorizationRequirement[] sysAdmin = [new RequiresSysAdminRequirement()];

            Assert.True((await authorization.AuthorizeAsync(Admin(6, "sysadmin"), null, sysAdmin)).Succeeded);
            Assert.False((await authorization.AuthorizeAsync(Admin(5), null, sysAdmin)).Succeeded);
        }
    }
}
