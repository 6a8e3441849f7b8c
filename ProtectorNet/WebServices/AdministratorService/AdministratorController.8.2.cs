/*
 * Provides two administrator endpoints: a paged search of administrators and a report of the login
 * options for the caller's tenant. Both start by getting the database context and the admin
 * session. The search builds one Entity Framework query step by step, narrowing it by customer,
 * permission, soft deletion, the caller's filter and partitions. It then pages that query and
 * sends back only each administrator's id and name. The options endpoint reads the tenant row and
 * its auth config and lists the login methods and password and two-factor settings that apply.
 */
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Db.Exceptions;
using ProtectorNet.Config.Abstract;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Lang;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract.Config;
using Microsoft.AspNetCore.Authorization;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.DateHelpers;
using ProtectorNet.CommonActors;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.WebUtilities;
using System.Net;
using ProtectorNet.Middleware.Customer.Exceptions;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.STID.Server.Common;
using ProtectorNet.STID.Server.Requests;
using ProtectorNet.STID.Server.Responses;
using ProtectorNet.STID.Server;
using System.Linq;
using ProtectorNet.ACE.Abstract;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices.AdministratorService
{
    public partial class AdministratorController : SydeRo
    {
        /// <summary>
        /// The optional permission is passed into the permission filter, and the optional
        /// partitionId narrows results to one partition.
        /// </summary>
        [HttpPost]
        [Route("findadmin")]
        public async Task<ActionResult<GenericPagedResponse<LimitedAdmin>>> GetAdmins(GenericPagedRequest<Administrator> request, Permissions? permission, int? partitionId)
        {
            MainDatabaseContext _db = await GetDb();
            var _session = await GetAdminSession();

            // The query stays unexecuted until paging, so each later step adds to the same
            // database query rather than filtering in memory.
            var final = _db.Administrators
                .Include(a => a.Credentials)
                .BindCustomer(_session.CustomerId)
                .FilterGlobalByPermission(_session, (Permissions)159, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // An explicit partitionId wins; the request's partition scope is only consulted when
            // none was given.
            var partitions = new List<int>();
            if (partitionId.HasValue)
                partitions.Add(partitionId.Value);

            if (partitions.Count == 0 && HTTPRequestHelpers.HasPartitionScope(Request))
                partitions = (List<int>)HTTPRequestHelpers.GetPartitionsScoped(Request);

            if (partitions.Count > 0)
            {
                // An administrator is kept if they are a system admin, if they hold an allowed
                // direct permission that is global or in a listed partition, or if they belong to
                // a non-deleted security group with such a privilege. For example, with partitions
                // [3], a user whose only allowed privilege is in partition 5 is dropped, while one
                // with a global privilege is kept.
                final = final.Where(e => e.SystemAdmin || e.Permissions.Any(e => e.Allow && (e.PartitionId == null || partitions.Contains(e.PartitionId.Value))) || e.SecurityGroups.Any(e => e.SecurityGroup.DeletedOn == null &&
                e.SecurityGroup.Privileges.Any(e => e.Allow && (e.PartitionId == null || partitions.Contains(e.PartitionId.Value)))));
            }

            var optimizedResult = final.Select(e => new LimitedAdmin()
            {
                Id = e.Id,
                Name = e.Name
            });

            // The caller's sort order is used when it has at least one entry; otherwise results
            // are sorted by first name, then last name, both ascending.
            var paged = await DefaultPagedResponse(final, request,
                request.OrderByDefintion != null && request.OrderByDefintion.Count != 0
                    ? request.OrderByDefintion.ToArray()
                    : new List<OrderByDefinition>()
                    {
                        new OrderByDefinition(OrderByDirection.Ascending, "FirstName"),
                        new OrderByDefinition(OrderByDirection.Ascending, "LastName")
                    }.ToArray());

            // The page is sorted and cut on the administrators; only the id and name are returned.
            return Ok(new GenericPagedResponse<LimitedAdmin>
            {
                TotalRecords = paged.TotalRecords,
                OrderedBy = paged.OrderedBy,
                Results = paged.Results.Select(e => new LimitedAdmin() { Id = e.Id, Name = e.Name }).ToList()
            });

        }

        /// <summary>
        /// AllowAnonymous lets callers reach this action without a cookie or API key, though the
        /// body still reads the admin session.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [AllowAnonymous]
        [PreventFeatureUsage("MultiTenant")]
        [HttpGet]
        [Route("options")]
        public async Task<IActionResult> GetAuthOptions()
        {
            var _session = await GetAdminSession();
            var _db = await GetDb();
            var tenant = await _db.Customers.FirstOrDefaultAsync(e => e.Id == _session.CustomerId);
            AuthConfig? config;
            // The response is 404 when no customer row matches the session's customer or no auth
            // config exists for the session's tenant. Because of this check, config and tenant are
            // non-null below.
            if (tenant == null || !_authConfigManager.TryGetConfig(_session.TenantId, out config))
                return NotFound();

            // STID is always listed; the checks below add the other methods.
            var response = new AuthOptionsResponse()
            {
                Methods = new() { AuthenticationMethod.STID },
                InvitationsEnabled = config.EnableInvitations,
                InvitationDuration = config.InviteDuration,
                MinPasswordLength = config.Local.MinPasswordLength,
                MaxPasswordLength = config.Local.MaxPasswordLength,
                PasswordRequirements = config.Local.PasswordRequirements,
                PasswordExpiry = config.Local.PasswordExpiry,
                EnableTOTP = config.TFA.EnableTOTP,
                EnableWebAuthn = config.TFA.EnableWebAuthn
            };


            if (config.Local.Enabled)
                response.Methods.Add(AuthenticationMethod.Local);

            // LDAP needs the vendor feature flag and both tenant switches to be set.
            if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.LDAP) && tenant.LDAPEnabled && tenant.AllowLDAPAuthentication)
                response.Methods.Add(AuthenticationMethod.Ldap);

            // OAuth is listed if at least one configured provider is enabled.
            if (config.OAuth.Any(e => e.Enabled))
                response.Methods.Add(AuthenticationMethod.OAuth);

            return Ok(new GenericFindResponse<AuthOptionsResponse>(response));
        }
    }
}
