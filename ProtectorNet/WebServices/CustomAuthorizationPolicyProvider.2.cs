/*
 * Builds authorization policies from their names when they are requested. The exact name
 * "RequiresSysAdmin" gets a sysadmin requirement. A name that starts with "Permission"
 * (case-insensitive) and ends in a Permissions value gets a partition-access requirement for that
 * value. Every other name, and the default and fallback policies, go to a
 * DefaultAuthorizationPolicyProvider built from the same options. Policies built here authenticate
 * with the cookie scheme.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices;

public class CustomAuthorizationPolicyProvider : IAuthorizationPolicyProvider
{
    const string SYSADMIN_POLICY = "RequiresSysAdmin";
    const string PERMISSION_POLICY = "Permission";

    DefaultAuthorizationPolicyProvider BackupPolicyProvider { get; }

    public CustomAuthorizationPolicyProvider(IOptions<AuthorizationOptions> options)
    {
        BackupPolicyProvider = new DefaultAuthorizationPolicyProvider(options);
    }

    public Task<AuthorizationPolicy> GetDefaultPolicyAsync()
        => BackupPolicyProvider.GetDefaultPolicyAsync();

    public Task<AuthorizationPolicy> GetFallbackPolicyAsync()
        => BackupPolicyProvider.GetFallbackPolicyAsync();

    public Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
    {
        // The builder is created before the name is checked and is discarded when the name is
        // passed to the backup provider.
        var policy = new AuthorizationPolicyBuilder(CookieAuthenticationDefaults.AuthenticationScheme);

        // Exact, case-sensitive comparison, unlike the case-insensitive prefix test below.
        if (policyName == SYSADMIN_POLICY)
        {
            policy.AddRequirements(new RequiresSysAdminRequirement());
        }
        else if (policyName.StartsWith(PERMISSION_POLICY, StringComparison.OrdinalIgnoreCase)
            && Enum.TryParse<Permissions>(policyName[PERMISSION_POLICY.Length..], out var permission))
        {
            // The suffix after the prefix must parse as a Permissions value, which Enum.TryParse
            // also accepts as a number. A bare "Permission" leaves an empty suffix that fails to
            // parse and falls through to the backup provider.
            policy.AddRequirements(new RequiresAccessToAnyPartitionRequirement(permission));
        }
        else
        {
            // For names that are not registered, the default provider returns a null policy.
            return BackupPolicyProvider.GetPolicyAsync(policyName);
        }

        return Task.FromResult(policy.Build());
    }
}
