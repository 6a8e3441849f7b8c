/*
 * Defines a "RequiresSysAdmin" authorization policy: the attribute names it, the requirement holds
 * no data, and the handler succeeds only for users in the sysadmin role.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices {
    public class RequiresSysAdminAttribute : AuthorizeAttribute {
        public RequiresSysAdminAttribute() {
            Policy = "RequiresSysAdmin";
        }
    }

    public class RequiresSysAdminRequirement : IAuthorizationRequirement {
        public RequiresSysAdminRequirement() {
        }
    }

    public class RequiresSysAdminHandler : AuthorizationHandler<RequiresSysAdminRequirement> {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, RequiresSysAdminRequirement requirement) {
            if (context.User.IsInRole("sysadmin")) {
                context.Succeed(requirement);
            }

            // Other users are left unmarked rather than failed, so another handler may still
            // satisfy the requirement.
            return Task.CompletedTask;
        }
    }
}
