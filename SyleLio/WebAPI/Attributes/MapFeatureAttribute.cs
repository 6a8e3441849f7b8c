/*
 * Authorization pieces for a policy named "RequiresMap". MapFeatureAttribute puts that policy name
 * on action methods, and MapFeatureRequirement carries a VendorFeatureFlags value.
 * MapFeatureHandler decides the requirement only by whether the user holds a claim of type
 * "AdministratorId".
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Licensing;

namespace ProtectorNet.WebAPI.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MapFeatureAttribute : AuthorizeAttribute
    {
        public MapFeatureAttribute()
        {
            Policy = "RequiresMap";
        }
    }

    public class MapFeatureRequirement : IAuthorizationRequirement
    {
        public MapFeatureRequirement(VendorFeatureFlags feature)
        {
            Feature = feature;
        }
        
        public VendorFeatureFlags Feature { get; set; }
    }

    public class MapFeatureHandler : AuthorizationHandler<MapFeatureRequirement>
    {
        private readonly IPrivilegeCache _privilegeCache;
        private readonly ILicenseDirector _licenseDirector;

        public MapFeatureHandler(IPrivilegeCache privilegeCache, ILicenseDirector licenseDirector)
        {
            _privilegeCache = privilegeCache;
            _licenseDirector = licenseDirector;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, MapFeatureRequirement requirement)
        {
            if (!context.User.HasClaim(e => e.Type == "AdministratorId"))
            {
                // Fail() makes authorization fail even if another handler succeeds this
                // requirement, and the return skips Succeed.
                context.Fail();
                return;
            }

            context.Succeed(requirement);
        }
    }
}
