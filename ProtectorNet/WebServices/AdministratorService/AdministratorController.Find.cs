/*
 * Two read-only endpoints look up one administrator by id within the caller's session scope. Each
 * opens a database context, loads the admin session and requires an auth config for the session's
 * tenant. Each then narrows the administrators query by permission, customer and soft-deletion
 * before matching the id. FindAdministrator combines the entity with tenant password and lockout
 * settings, while FindAdministratorByPrivilege returns only the name fields.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.AdministratorService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [ServiceDescription("Administrators Service", "Manage administrators and permissions")]
    public partial class AdministratorController : SydeRo
    {
        [HttpGet]
        [Route("/api/Administrators/{id}")]
        public async Task<ActionResult<FindAdministratorResponse>> FindAdministrator([FromRoute] int  id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // A tenant with no auth config gets a bare 404, while a missing administrator gets a
            // 404 whose body is the id.
            if(!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig))
            {
                return NotFound();
            }
            // Credentials and each group's SecurityGroup are eagerly loaded because the
            // deleted-group filter and the two-factor check below read them.
            var administrationEntities = db.Administrators
                .Include(a => a.Credentials)
                .Include(e => e.SecurityGroups)
                .ThenInclude(e => e.SecurityGroup);

            var administrators = administrationEntities.FilterGlobalByPermission(session, Permissions.View_Administrators);

            // The id is matched only after the permission, customer and soft-delete filters, so an
            // administrator outside the caller's scope looks the same as one that does not exist.
            var dbResult = await administrators.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id);

            if (dbResult == null)
            {
                return new NotFoundObjectResult(id);
            }
            //remove from list for security groups that are deleted
            dbResult.SecurityGroups = dbResult.SecurityGroups.Where(e => !e.SecurityGroup.DeletedOn.HasValue).ToList();
            DateTime? lockoutUntil = null;
            // Lockout is reported only while the attempt count is at the limit and the window is
            // still open. For example, with a limit of 5, a 15-minute window, 5 attempts and a
            // last attempt at 10:00, a request at 10:10 reports 10:15, while one at 10:20 reports
            // null.
            if (dbResult.LoginAttempts >= authConfig.Local.MaxPasswordAttempts && dbResult.LastLoginAttempt.HasValue && (dbResult.LastLoginAttempt.Value.AddMinutes(authConfig.Local.MaxPasswordAttemptLockoutTime) > _timeProvider.UtcNow()))
                lockoutUntil = dbResult.LastLoginAttempt.Value.AddMinutes(authConfig.Local.MaxPasswordAttemptLockoutTime);

            TFAMethod tfaMethod = TFAMethod.None;
            // A stored TOTP hash takes precedence over an authenticator id, so an administrator
            // with both is reported as TOTP.
            if (dbResult.Credentials != null && !string.IsNullOrEmpty(dbResult.Credentials.TOTPHash))
                tfaMethod = TFAMethod.TOTP;
            else if (dbResult.AuthenticatorId != null)
                tfaMethod = TFAMethod.TOTP;

            return new OkObjectResult(new FindAdministratorResponse(dbResult)
            {
                Lockout = lockoutUntil,
                TFA = tfaMethod,
                MaxAPIKeyExpiry = _authOptions.MaxAPIKeyExpiry,
                PasswordReqs = new ProtectorNet.WebAPI.Controllers.AdministratorService.PasswordReqs
                {
                    MinPasswordLength = authConfig.Local.MinPasswordLength,
                    MaxPasswordLength = authConfig.Local.MaxPasswordLength,
                    PasswordRequirements = authConfig.Local.PasswordRequirements
                },
                InviteKey = dbResult.InviteKey,
                PushSubscription = !string.IsNullOrEmpty(dbResult.PushToken)
            });
        }

        [HttpGet]
        [Route("/api/Administrators/{id}/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericFindResponse<SplitNamedActor>>> FindAdministratorByPrivilege([FromRoute] int id, [FromRoute] Permissions permission)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig))
            {
                return NotFound();
            }
            var administrationEntities = db.Administrators
                .Include(a => a.Credentials)
                .Include(e => e.SecurityGroups)
                .ThenInclude(e => e.SecurityGroup);

            // The requested permission goes to the same filter alongside View_Administrators, so an
            // administrator it excludes yields the same 404 as an unknown id.
            var administrators = administrationEntities.FilterGlobalByPermission(session, Permissions.View_Administrators, permission);

            var dbResult = await administrators.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id);

            if (dbResult == null)
            {
                return new NotFoundObjectResult(id);
            }

            // Only the id and the name fields are returned.
            return Ok(new GenericFindResponse<SplitNamedActor>(new SplitNamedActor
            {
                Id = dbResult.Id,
                FirstName = dbResult.FirstName,
                LastName = dbResult.LastName
            }));
        }
    }
}
