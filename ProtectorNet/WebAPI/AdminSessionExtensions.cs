/*
 * Loads the administrator's security group ids, keeping only those that pass FilterSoftDeleted,
 * then loads every privilege granted to the administrator directly or through any of those groups.
 * It stores the groups and privileges in the privilege cache for the tenant, builds a claims
 * identity from the administrator's profile and signs it in with the cookie scheme. The two
 * queries must run in this order, because the privilege filter uses the group id list from the
 * first one. The identity that is returned is the same one placed in the issued principal.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI
{
    public static class AdminSessionExtensions
    {
        /// <summary>
        /// admin and admin.Credentials are read without null checks, so both must be non-null. The
        /// tenant id comes from the caller and is not checked against the administrator here.
        /// </summary>
        public static async Task<ClaimsIdentity> BuildAdminSession(this HttpContext context, MainDatabaseContext db, IPrivilegeCache privilegeCache, Guid tenantId, Administrator admin)
        {
            // AsNoTracking keeps these read-only rows out of the context's change tracker. The
            // ToListAsync materialises the ids so that the next query can translate
            // groups.Contains into an IN list.
            var groups = await db
                .Administrators
                .AsNoTracking()
                .Where(e => e.Id == admin.Id)
                .SelectMany(e => e.SecurityGroups)
                .Select(e => e.SecurityGroup)
                .FilterSoftDeleted()
                .Select(e => e.Id)
                .ToListAsync();

            // A privilege row matches on its AdministratorId or on its SecurityGroupId. When the
            // administrator belongs to no groups, the list is empty and only direct grants match.
            var privileges = await db
                .Privileges
                .AsNoTracking()
                .Where(e => (e.AdministratorId.HasValue && e.AdministratorId == admin.Id)
                            || (e.SecurityGroupId.HasValue && groups.Contains(e.SecurityGroupId.Value)))
                .ToListAsync();

            // The cache receives the raw privilege rows together with the group ids and the
            // SystemAdmin flag, keyed by tenant and administrator id. It is updated before
            // sign-in.
            privilegeCache.AddOrUpdatePrivileges(tenantId, admin.Id, admin.SystemAdmin, groups, privileges);

            // Name, role and sid use the standard WS-* claim type URIs, and the other claims use
            // plain custom keys. Every value must be non-null, because the Claim constructor
            // rejects null. Role becomes "sysadmin" or "regular", and TimeFormat becomes "24" when
            // MilitaryTime is set and "12" when it is not.
            var claims = new List<Claim> 
            {
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", admin.Credentials.Username),
                new Claim("FullName", admin.Name),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", admin.SystemAdmin ? "sysadmin" : "regular"),
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sid", admin.Id.ToString()),
                new Claim("CustomerId", admin.CustomerId.ToString()),
                new Claim("TenantId", tenantId.ToString()),
                new Claim("FirstName", admin.FirstName), 
                new Claim("LastName", admin.LastName),
                new Claim("AdministratorId", admin.Id.ToString()),
                new Claim("Email", admin.EmailAddress),
                new Claim("Language", admin.Language),
                new Claim("DateFormat", admin?.DateTimeFormat??"MM//DD//YYYY"),
                new Claim("TimeFormat", admin.MilitaryTime ? "24" : "12"),
                 new Claim("DefaultDashboardId",admin.DefaultDashboardId.ToString())
            };

            // Passing the scheme name as the authentication type makes the identity report
            // IsAuthenticated as true.
            var claimsIdentity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
            await context.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(claimsIdentity));

            return claimsIdentity;
        }
    }
}
