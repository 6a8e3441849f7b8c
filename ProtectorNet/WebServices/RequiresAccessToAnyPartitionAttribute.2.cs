/*
 * Authorizes a method when the user holds a given permission in at least one partition. The
 * attribute stores the permission inside its policy name, and the requirement carries it. The
 * handler succeeds for sysadmins and for administrators who have that permission in any partition
 * according to the privilege cache. It also succeeds for those who pass the cache's actor
 * privilege check.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices {
    [AttributeUsage(AttributeTargets.Method)]
	public class RequiresAccessToAnyPartitionAttribute : AuthorizeAttribute {
        private const string POLICY_PREFIX = "Permission";
        public RequiresAccessToAnyPartitionAttribute(Permissions permission) {
            Permission = permission;
        }
        public Permissions Permission {
            get {
                // The getter reverses the setter by parsing the text after the 10-character
                // prefix: "PermissionRead" gives Read, and any unparseable suffix also falls back
                // to Read.
                if (Enum.TryParse(Policy.Substring(POLICY_PREFIX.Length), out Permissions permission)) {
                    return permission;
                }  else {
                    return Permissions.Read;
                }
            }
            set => Policy = $"{POLICY_PREFIX}{value}";
        }
    }

    public class RequiresAccessToAnyPartitionRequirement : IAuthorizationRequirement { 
        public RequiresAccessToAnyPartitionRequirement(Permissions permission) {
            Permission = permission;
        }

        public Permissions Permission { get; }
    }

    public class RequiresAccessToAnyPartitionHandler : AuthorizationHandler<RequiresAccessToAnyPartitionRequirement> {
        private readonly IPrivilegeCache _privilegeCache;
        public RequiresAccessToAnyPartitionHandler(IPrivilegeCache privilegeCache) {
            _privilegeCache = privilegeCache;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, RequiresAccessToAnyPartitionRequirement requirement) {
            // The claim check comes first, so even a sysadmin without an AdministratorId claim is
            // failed, and an explicit Fail overrides any other handler's success.
            if (!context.User.HasClaim(claim => claim.Type == "AdministratorId")) {
                context.Fail();
                return;
            }
            if (context.User.IsInRole("sysadmin")) {
                context.Succeed(requirement);
            } else {
                var adminId = context.User.GetClaimInt("AdministratorId");
                var tenantId = context.User.GetClaimGuid("TenantId");
                var partitions = await _privilegeCache.GetPartitionsWithPermission(tenantId, adminId, requirement.Permission);
                if (partitions.Count() > 0) {
                    context.Succeed(requirement);
                } else {
                    // Reached only when no partition grants the permission; this check is
                    // synchronous and does not take the requested permission.
                    var check = _privilegeCache.CheckAdministratorActorPriviledges(tenantId, adminId);
                    if (check) {
                        context.Succeed(requirement);
                    } else {
                        context.Fail();
                    }
                }
            }
        }
    }
}
