/*
 * Handles a PUT that changes an administrator's password. It checks the caller's rights and loads
 * the tenant's auth config, then loads the target administrator through BindCustomer and
 * FilterSoftDeleted. It verifies the current password, validates the new one against the tenant's
 * local rules, stores a freshly salted hash with the update time and expiry, hands an update
 * activity to the factory and saves once. Every failure returns before anything is written.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
namespace ProtectorNet.WebServices.AdministratorService
{
    public partial class AdministratorController : SydeRo
    {
        [ProtectorNet.ServiceReturnType(typeof(ChangePasswordResponse))]
        [Microsoft.AspNetCore.Mvc.HttpPut("/api/Administrators/{id}/ChangePassword")]
        [IgnoreLicenseRequestFilter]
        [ProtectorNet.WebAPI.SwaggerNotDocumented]
        public async Task<Microsoft.AspNetCore.Mvc.ActionResult<ChangePasswordResponse>> ChangePassword([Microsoft.AspNetCore.Mvc.FromRoute] int id, [Microsoft.AspNetCore.Mvc.FromBody] ChangePassword request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // A missing "Update_Security" entry leaves priviledge null, so the check below treats
            // it as not allowed.
            var priviledge = session.GetPrivileges().Where(e => e.PermissionId == "Update_Security").FirstOrDefault();
            // Sys admins pass without the privilege.
            var canUpdateAdmin = session.IsSysAdmin || (priviledge?.Allow == true);
            if (!canUpdateAdmin) return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.AdminCannotResetPassword));
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig)) return NotFound();
            var admin = await db.Administrators.Include(e => e.Credentials).Where(a => a.Id == id).BindCustomer(session.CustomerId).FilterSoftDeleted().FirstOrDefaultAsync();
            if (admin == null) return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.AdminNotFound, new string[] { "Id" }));
            if (admin.AuthenticationMethod != ProtectorNet.CommonActors.AuthenticationMethod.Local) return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.AdminLDAPPasswordReset));
            // Non-sys-admins may change only their own password.
            if (admin.Id != session.AdministratorId && !session.IsSysAdmin) return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.AdminNotSysAdmin));
            // The current-password check is skipped only for a sys admin sending an empty
            // Password. A sys admin who does send one must still match it.
            if (!session.IsSysAdmin || string.IsNullOrEmpty(request.Password) == false)
                if (ProtectorNet.Security.CyvonixSecurityProvider.EncryptUpdate(request.Password, admin.Credentials.Salt.Value) != admin.Credentials.PasswordV2) return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.InvalidPassword));
            if (!authConfig.Local.ValidatePassword(request.NewPassword)) return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult("Password does not meet one or more requirements", new[] { nameof(request.NewPassword) }));
            // A new salt is drawn for every change, and the hash on the next line uses it, so the
            // stored hash and salt always belong together.
            int salt = ProtectorNet.Security.CyvonixSecurityProvider.GetSalt();
            admin.Credentials.SetPasswordV2(ProtectorNet.Security.CyvonixSecurityProvider.EncryptUpdate(request.NewPassword, salt));
            admin.Credentials.Salt = salt;
            admin.Credentials.LastUpdated = _timeProvider.UtcNow();

            // PasswordExpiry counts days: 90 gives now plus 90 days, while 0 or less clears the
            // expiry.
            if(authConfig.Local.PasswordExpiry > 0)
                admin.Credentials.ExpiresOn = _timeProvider.UtcNow().AddDays(authConfig.Local.PasswordExpiry);
            else
                admin.Credentials.ExpiresOn = null;

            // Created with the same context before the one SaveChangesAsync, so the credential
            // edits reach the database only at that save.
            _adminActivityFactory.Create(db, admin, ProtectorNet.CommonActors.ActivityType.Updated);
            await db.SaveChangesAsync();
            // Expiry is null when passwords do not expire.
            return new Microsoft.AspNetCore.Mvc.OkObjectResult(new ChangePasswordResponse { Expiry = admin.Credentials.ExpiresOn });
        }
    }
}
