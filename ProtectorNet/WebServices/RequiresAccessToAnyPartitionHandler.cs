/*
 * Authorizes permission-based policies. A caller without an AdministratorId claim fails, and the
 * sysadmin role passes outright. Any other caller passes if the privilege cache returns at least
 * one partition where the requirement's permission is granted for that tenant and administrator.
 * Failing that, CheckAdministratorActorPriviledges can still let them through.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices
{
    public class RequiresAccessToAnyPartitionHandler : AuthorizationHandler<RequiresAccessToAnyPartitionRequirement>
    {
        private readonly IPrivilegeCache _privilegeCache;

        public RequiresAccessToAnyPartitionHandler(IPrivilegeCache privilegeCache)
        {
            _privilegeCache = privilegeCache;
        }

        protected override async Task HandleRequirementAsync(
            AuthorizationHandlerContext context, RequiresAccessToAnyPartitionRequirement requirement)
        {
            // The claim check comes first because the claim readers further down assume
            // AdministratorId exists.
            if (!context.User.HasClaim(e => e.Type == "AdministratorId")) { context.Fail(); return; }

            if (context.User.IsInRole("sysadmin")) context.Succeed(requirement);
            else
            {
                var adminId = context.User.GetClaimInt("AdministratorId");
                var tenantId = context.User.GetClaimGuid("TenantId");
                var partitions = await _privilegeCache.GetPartitionsWithPermission(tenantId, adminId, requirement.Permission);
                // An empty partition sequence is not a denial by itself, because the
                // actor-privilege check still gets a chance.
                if (partitions.Count() > 0) context.Succeed(requirement);
                else if (_privilegeCache.CheckAdministratorActorPriviledges(tenantId, adminId))
                    context.Succeed(requirement);
                else context.Fail();
            }
        }
    }
}
