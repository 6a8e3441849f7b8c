/*
 * Defines an authorization requirement that carries a vendor feature flag, and a handler for that
 * requirement. The handler marks the requirement as met on every call, whatever Feature holds, so
 * this check alone never denies a request. ASP.NET Core calls the handler for each policy that
 * includes this requirement.
 */
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Licensing;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices;

public class ActionPlanFeatureRequirement : IAuthorizationRequirement
{
    public ActionPlanFeatureRequirement(VendorFeatureFlags feature)
    {
        Feature = feature;
    }
    /// <summary>
    /// The feature flag is set in the constructor, and it can be changed later through the setter.
    /// </summary>
    public VendorFeatureFlags Feature { get; set; }
}

public class ActionPlanFeatureHandler : AuthorizationHandler<ActionPlanFeatureRequirement>
{
    private readonly IPrivilegeCache _privilegeCache;
    private readonly ILicenseDirector _licenseDirector;

    public ActionPlanFeatureHandler(IPrivilegeCache privilegeCache,
        ILicenseDirector licenseDirector)
    {
        _privilegeCache = privilegeCache;
        _licenseDirector = licenseDirector;
    }

    protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, ActionPlanFeatureRequirement requirement)
    {
        // Succeed is called with no condition.
        context.Succeed(requirement);
    }
}
