/*
 * Builds a real authorization service from a service collection with the custom policy provider,
 * two handlers and a privilege cache that answers for one administrator, one permission and one
 * tenant. Principals come from Admin, which always adds a TenantId claim and adds AdministratorId
 * and role claims only when they are given. Each test passes a policy name to AuthorizeAsync and
 * checks Succeeded.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebServices;

namespace Backend.Tests.Vocabulary
{
    /// <summary>
    /// [RequiresAccessToAnyPartition(X)] names the policy "PermissionX"; the policy provider turns it
    /// into a requirement that the handler checks against the privilege cache, through the real
    /// authorization service.
    /// </summary>
    public class PermissionPolicyTests
    {
        /// <summary>
        /// The value is random per run; Admin puts it in every principal and the cache compares
        /// against it, so any other tenant gets no partitions.
        /// </summary>
        private static readonly Guid Tenant = Guid.NewGuid();

        /// <summary>Administrator 5 holds View_Sites in partition 1, nothing else.</summary>
        private class Privileges : IPrivilegeCache
        {
            /// <summary>
            /// Returns [1] only when tenant, administrator 5 and View_Sites all match; every other
            /// combination gets an empty list.
            /// </summary>
            public Task<IEnumerable<int>> GetPartitionsWithPermission(Guid tenantId, int administratorId, Permissions permission)
                => Task.FromResult<IEnumerable<int>>(tenantId == Tenant && administratorId == 5 && permission == Permissions.View_Sites ? [1] : []);
            /// <summary>
            /// Returns false for every administrator, so the sysadmin outcomes in these tests come
            /// from the role claim.
            /// </summary>
            public bool CheckAdministratorActorPriviledges(Guid tenantId, int administratorId) => false;
            /// <summary>
            /// This and the remaining members throw NotSupportedException, so a call on any of them
            /// shows up as an error rather than as an empty answer.
            /// </summary>
            public Task<IEnumerable<int>> GetPartitions(Guid tenantId, int administratorId) => throw new NotSupportedException();
            public IEnumerable<IPrivilege> GetPrivileges(Guid tenantId, int administratorId) => throw new NotSupportedException();
            public IEnumerable<int> GetSecurityGroups(Guid tenantId, int administratorId) => throw new NotSupportedException();
            public IReadOnlyDictionary<Permissions, PermissionDetails> GetComputedPrivileges(Guid tenantId, int administratorId) => throw new NotSupportedException();
            public void AddOrUpdatePrivileges(Guid tenantId, int administratorId, bool systemAdmin, IEnumerable<int> securityGroups, IEnumerable<IPrivilege> privileges) => throw new NotSupportedException();
            public void UpdatePrivileges(Guid tenantId, int administratorId, bool? systemAdmin, IEnumerable<int> securityGroups, IEnumerable<IPrivilege> privileges) => throw new NotSupportedException();
            public Task UpdateAdmin(Guid tenantId, int adminId) => throw new NotSupportedException();
        }

        /// <summary>
        /// Each call builds its own container, and no authorization state is shared between tests.
        /// </summary>
        private static IAuthorizationService Authorization()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddAuthorization();
            // The custom provider is added after AddAuthorization, so resolving
            // IAuthorizationPolicyProvider yields this most recent registration.
            services.AddSingleton<IAuthorizationPolicyProvider, CustomAuthorizationPolicyProvider>();
            // Both handlers are registered under IAuthorizationHandler, and the authorization
            // service asks every registered handler about each requirement.
            services.AddSingleton<IAuthorizationHandler, RequiresAccessToAnyPartitionHandler>();
            services.AddSingleton<IAuthorizationHandler, RequiresSysAdminHandler>();
            services.AddSingleton<IPrivilegeCache, Privileges>();
            return services.BuildServiceProvider().GetRequiredService<IAuthorizationService>();
        }

        /// <summary>
        /// A null id leaves out the AdministratorId claim and a null role leaves out the role
        /// claim; the non-empty authentication type "Cookies" makes the identity authenticated.
        /// </summary>
        private static ClaimsPrincipal Admin(int? id, string role = null)
        {
            var claims = new List<Claim> { new("TenantId", Tenant.ToString()) };
            if (id.HasValue) claims.Add(new("AdministratorId", id.Value.ToString()));
            if (role != null) claims.Add(new(ClaimTypes.Role, role));
            return new ClaimsPrincipal(new ClaimsIdentity(claims, "Cookies"));
        }

        [Fact]
        public async Task PermissionPolicyNeedsThePrivilegeInSomePartition()
        {
            // The policy name is taken from the attribute, so the test uses the same string the
            // attribute produces.
            var policy = new RequiresAccessToAnyPartitionAttribute(Permissions.View_Sites).Policy;
            var authorization = Authorization();

            // Administrator 5 has View_Sites in partition 1 and succeeds; administrator 6 and the
            // Add_Sites policy both get an empty partition list and are refused.
            Assert.True((await authorization.AuthorizeAsync(Admin(5), policy)).Succeeded);
            Assert.False((await authorization.AuthorizeAsync(Admin(6), policy)).Succeeded);
            Assert.False((await authorization.AuthorizeAsync(Admin(5), "PermissionAdd_Sites")).Succeeded);
            // Without an AdministratorId claim the principal is refused even though its tenant
            // matches.
            Assert.False((await authorization.AuthorizeAsync(Admin(null), policy)).Succeeded);
            // Administrator 6 has no partitions for Add_Sites but passes with the sysadmin role.
            Assert.True((await authorization.AuthorizeAsync(Admin(6, "sysadmin"), "PermissionAdd_Sites")).Succeeded);
            // A name that names no permission goes to the default provider, which knows no such policy.
            await Assert.ThrowsAsync<InvalidOperationException>(() => authorization.AuthorizeAsync(Admin(5), "PermissionNo_Such"));
        }

        [Fact]
        public async Task SysAdminPolicyRefusesOtherAdministrators()
        {
            var authorization = Authorization();

            // The role claim alone decides this policy; administrator 5 holds View_Sites and is
            // still refused.
            Assert.True((await authorization.AuthorizeAsync(Admin(6, "sysadmin"), "RequiresSysAdmin")).Succeeded);
            Assert.False((await authorization.AuthorizeAsync(Admin(5), "RequiresSysAdmin")).Succeeded);
        }
    }
}
