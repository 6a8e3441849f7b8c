/*
 * Requirement and handler that pass a request only when the user holds the "sysadmin" role.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace ProtectorNet.WebServices
{
    public class RequiresSysAdminRequirement : IAuthorizationRequirement
    {

        public RequiresSysAdminRequirement()
        {
        }
    }
    public class RequiresSysAdminHandler : AuthorizationHandler<RequiresSysAdminRequirement>
    {
        protected override Task HandleRequirementAsync(
            AuthorizationHandlerContext context, RequiresSysAdminRequirement requirement)
        {
            // Other users are never failed explicitly here. The requirement just stays unmet, so
            // authorization fails unless another handler satisfies it.
            if (context.User.IsInRole("sysadmin"))
            {
                context.Succeed(requirement);
            }

            return Task.CompletedTask;
        }
    }
}
