/*
 * Resolves policy names at request time. The sysadmin name, names starting with "Permission" plus
 * an enum name, and the action-plan and map names are each turned into a one-requirement policy.
 * Any other name goes to the default provider built from the registered AuthorizationOptions,
 * which also supplies the default and fallback policies.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Attributes;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices
{
    public class CustomAuthorizationPolicyProvider : IAuthorizationPolicyProvider
    {
        const string SYSADMIN_POLICY = "RequiresSysAdmin";
        const string PERMISSION_POLICY = "Permission";
        const string ACTIONPLAN_POLICY = "RequiresActionPlan";
        const string MAP_POLICY = "RequiresMap";

        private DefaultAuthorizationPolicyProvider BackupPolicyProvider { get; }

        public CustomAuthorizationPolicyProvider(IOptions<AuthorizationOptions> options)
        {
            BackupPolicyProvider = new DefaultAuthorizationPolicyProvider(options);
        }

        public Task<AuthorizationPolicy> GetDefaultPolicyAsync() => BackupPolicyProvider.GetDefaultPolicyAsync();

        public Task<AuthorizationPolicy> GetFallbackPolicyAsync() => BackupPolicyProvider.GetFallbackPolicyAsync();

        public Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            // Every custom-built policy authenticates through the cookie scheme only.
            var policyBuilder = new AuthorizationPolicyBuilder(CookieAuthenticationDefaults.AuthenticationScheme);

            if (policyName == SYSADMIN_POLICY)
            {
                policyBuilder.AddRequirements(new RequiresSysAdminRequirement());
            }
            else if (policyName.StartsWith(PERMISSION_POLICY, StringComparison.OrdinalIgnoreCase)
                && Enum.TryParse(policyName.Substring(PERMISSION_POLICY.Length), out Permissions permission))
            {
                // The prefix match ignores case. The rest of the name must parse as a Permissions
                // value, and Enum.TryParse also accepts a numeric suffix. A bare "Permission"
                // leaves an empty suffix, which does not parse, so it falls to the backup
                // provider.
                policyBuilder.AddRequirements(new RequiresAccessToAnyPartitionRequirement(permission));
            }
            else if (policyName == ACTIONPLAN_POLICY)
            {
                policyBuilder.AddRequirements(new ActionPlanFeatureRequirement(VendorFeatureFlags.ActionControlEngine));
            }
            else if (policyName == MAP_POLICY)
            {
                policyBuilder.AddRequirements(new MapFeatureRequirement(VendorFeatureFlags.Maps));
            }
            else
            {
                // For a name it does not know, the default provider returns null.
                return BackupPolicyProvider.GetPolicyAsync(policyName);
            }
            return Task.FromResult(policyBuilder.Build());
        }
    }
}
