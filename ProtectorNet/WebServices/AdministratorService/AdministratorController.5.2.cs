/*
 * Two administrator endpoints: one changes a local administrator's password and one returns an
 * administrator's details. Both read the caller's session and the tenant's authentication config,
 * and answer 404 when the tenant has no config. Both also load the administrator only within the
 * session's customer and skip soft-deleted rows. The password change runs its checks in order,
 * from whether the administrator exists to the new password's policy, and changes nothing until
 * all pass. It then saves the new credentials and an activity record in one SaveChangesAsync.
 */
using ProtectorNet.Config;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.ACE;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.Auth.CommonHelpers;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Database;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Email.Providers;
using ProtectorNet.Exceptions;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Exceptions;
using ProtectorNet.Security;
using ProtectorNet.Security.LDAP;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Controllers.AdministratorService;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.AdministratorService
{
    public partial class AdministratorController : SydeRo
    {
        /// <summary>
        /// Changes the administrator password
        /// </summary>
        [HttpPut("{id}/changepassword", Name = "ChangeAdministratorPassword")]
        public async Task<ActionResult<ChangePasswordResponse>> ChangeAdministratorPassword(int id, ChangePassword request)
        {
            var db = await this.GetDb();
            HCCustomSession session = await GetAdminSession();
            
            if(!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig))
            {
                return NotFound();
            }

            // Credentials are included because the current-password check and the update below
            // both read and write them.
            Administrator administrator = await db.Administrators.Include(e => e.Credentials).Where(a => a.Id == id).BindCustomer(session.CustomerId).FilterSoftDeleted().FirstOrDefaultAsync();

            if (administrator == null)
            {
                return ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound, new[] { "Id" }));;
            }
            
            // Only locally authenticated administrators have a stored password to change, so any
            // other authentication method is refused here.
            if(administrator.AuthenticationMethod != AuthenticationMethod.Local)
            {
                return ReturnValidationError(request, new ValidationResult(Validation.AdminLDAPPasswordReset));
            }

            // A caller may change only their own password unless the session is a system
            // administrator.
            if(administrator.Id != session.AdministratorId && !session.IsSysAdmin)
            {
                return ReturnValidationError(request, new ValidationResult(Validation.AdminNotSysAdmin));
            }
            
            // A non-sysadmin must always prove the current password. A sysadmin may skip the check
            // by leaving Password empty, but a supplied value is still verified.
            if(!session.IsSysAdmin || !string.IsNullOrEmpty(request.Password))
            {
                if(CyvonixSecurityProvider.Encrypt(request.Password, administrator.Credentials.Salt.Value) != administrator.Credentials.Password)
                {
                    return ReturnValidationError(request, new ValidationResult(Validation.InvalidPassword));;
                }
            }
            
            // The tenant's local password policy is checked before any credential field is
            // changed, so a rejected request leaves the entity unmodified.
            if(!authConfig.Local.ValidatePassword(request.NewPassword))
            {
                return ReturnValidationError(request, new ValidationResult("Password does not meet one or more requirements", new[] { "NewPassword" }));
            }

            // Each change draws a fresh salt, and the stored hash is computed with that same salt,
            // so both are saved together.
            int salt = CyvonixSecurityProvider.GetSalt();
            administrator.Credentials.SetPassword(CyvonixSecurityProvider.Encrypt(request.NewPassword, salt));
            administrator.Credentials.Salt = salt;
            administrator.Credentials.LastUpdated = _timeProvider.UtcNow();

            // Expiry is in days, and zero or less means the password never expires. For example,
            // with 90 the password expires 90 days from now.
            if(authConfig.Local.PasswordExpiry > 0)
                administrator.Credentials.ExpiresOn = _timeProvider.UtcNow().AddDays(authConfig.Local.PasswordExpiry);
            else
                administrator.Credentials.ExpiresOn = null;
                
            // The activity factory gets the same context before the save, so anything it adds is
            // written in the same SaveChangesAsync call as the new credentials.
            _adminActivityFactory.Create(db, administrator, ActivityType.Modified);
            await db.SaveChangesAsync();
            
            return Ok(new ChangePasswordResponse { Expiry = administrator.Credentials.ExpiresOn });
        }

        /// <summary>
        /// Gets the administrator By Id
        /// </summary>
        [HttpGet("{id}", Name = "GetAdmimistratorByID")]
        public async Task<ActionResult<FindAdministratorResponse>> Find(int id)
        {
            var db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            
            if(!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig))
            {
                return NotFound();
            }

            // The permission filter runs in the query, so an administrator the caller may not view
            // gets the same 404 as one that does not exist.
            Administrator administrator = await db.Administrators.Include(a => a.Credentials).Include(e => e.SecurityGroups).ThenInclude(e => e.SecurityGroup).FilterGlobalByPermission(session, Permissions.AdministratorV, null).BindCustomer(session.CustomerId).Where(a => a.Id == id).FilterSoftDeleted().FirstOrDefaultAsync();

            if (administrator == null)
            {
                return NotFound(id);
            }

            // Memberships in soft-deleted security groups are dropped from the response.
            administrator.SecurityGroups = administrator.SecurityGroups.Where(e => !e.SecurityGroup.DeletedOn.HasValue).ToList();

            DateTime? lockout = null;
            // A lockout is reported only while it is active. With a limit of 5 attempts, a
            // 15-minute lockout and a fifth failure at 10:00, Lockout is 10:15 until then and null
            // afterwards.
            if (administrator.LoginAttempts >= authConfig.Local.MaxPasswordAttempts && administrator.LastLoginAttempt.HasValue && administrator.LastLoginAttempt.Value.AddMinutes(authConfig.Local.MaxPasswordAttemptLockoutTime) > _timeProvider.UtcNow())
                lockout = administrator.LastLoginAttempt.Value.AddMinutes(authConfig.Local.MaxPasswordAttemptLockoutTime);
            
            // A non-empty TOTP hash is checked first and maps to Email, so it takes precedence
            // over a registered authenticator, which maps to FIDO.
            TFAMethod TFA = TFAMethod.None;
            if (!string.IsNullOrEmpty(administrator.Credentials.TOTPHash))
                TFA = TFAMethod.Email;
            else if (administrator.AuthenticatorId.HasValue)
                TFA = TFAMethod.FIDO;
            
            // The tenant's password limits are returned with the record, so a client can check a
            // new password against the same policy that ChangeAdministratorPassword enforces.
            return Ok(new FindAdministratorResponse(administrator) { Lockout = lockout, TFA = TFA, PasswordReqs = new PasswordReqs { MinPasswordLength = authConfig.Local.MinPasswordLength, MaxPasswordLength = authConfig.Local.MaxPasswordLength, PasswordRequirements = authConfig.Local.PasswordRequirements} });
        }

    }
}
