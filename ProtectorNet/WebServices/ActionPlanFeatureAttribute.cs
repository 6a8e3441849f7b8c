/*
 * Marks a method as requiring the "RequiresActionPlan" authorization policy.
 */
using System;
using Microsoft.AspNetCore.Authorization;

namespace ProtectorNet.WebServices;

[AttributeUsage(AttributeTargets.Method)]
public class ActionPlanFeatureAttribute : AuthorizeAttribute
{
    public ActionPlanFeatureAttribute()
    {
        Policy = $"RequiresActionPlan";
    }
}
