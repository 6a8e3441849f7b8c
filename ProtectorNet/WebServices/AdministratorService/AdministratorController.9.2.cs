/*
 * Confirms TOTP two-factor enrollment for the administrator on the current session. The code in
 * the request is checked against a secret that must already be in the HTTP session under
 * "tfa:totpSecret". Before verification runs, the tenant's TOTP setting, the administrator's login
 * method and any existing enrollment must all pass their checks. On success the secret is
 * encrypted into the administrator's credentials, an activity record is added to the same context,
 * and both are saved in one call.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Security;
using ProtectorNet.WebAPI.Common.DTOs;
using OtpNet;

namespace ProtectorNet.WebServices.AdministratorService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Administrators Service", "Manage administrators and permissions")]
    public partial class AdministratorController : SydeRo
    {
        /// <summary>
        /// Returns NotFound when TOTP is off for the tenant or the administrator is missing or
        /// soft-deleted. Each rejected state gives a validation error. Otherwise it returns the
        /// administrator id with the saved change count.
        /// </summary>
        [HttpPost("EnrollTotp")]
        public async Task<IActionResult> Enroll_TOTP(EnrollTOTPRequest request)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig) || !authConfig.TFA.EnableTOTP)
                return NotFound();
            var admin = await db.Administrators.Include(e => e.Credentials).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == session.AdministratorId);
            if (admin == null)
                return NotFound();
            if (admin.AuthenticationMethod == AuthenticationMethod.WEBAUTHN || admin.AuthenticationMethod == AuthenticationMethod.USERDEFINED2)
                return await ReturnValidationError(validationErrors: new ValidationResult("Two factor authentication not supported by authentication method " + admin.AuthenticationMethod.ToString()));
            // An administrator counts as enrolled with either a stored TOTP secret or an
            // authenticator id, so enrolling a second time or over the other method is refused.
            if (!string.IsNullOrEmpty(admin.Credentials.TOTPHash) || admin.AuthenticatorId.HasValue)
                return await ReturnValidationError(validationErrors: new ValidationResult("Administrator already has two factor enrolled."));
            var totpSecret = HttpContext.Session.Get<byte[]>("tfa:totpSecret");
            if (totpSecret == null)
                return await ReturnValidationError(validationErrors: new ValidationResult("No pending TOTP secret to confirm."));
            var totp = new OtpNet.Totp(totpSecret);
            // The RFC network-delay window accepts the code for the current time step and one step
            // on either side, which allows for clock drift between client and server.
            if (!totp.VerifyTotp(request.Code, out var ts, VerificationWindow.RfcSpecifiedNetworkDelay))
                return await ReturnValidationError(validationErrors: new ValidationResult("TOTP code provided is not valid."));
            //now its enrolled
                admin.Credentials.TOTPHash = RijndaelEncrypter.Encrypt(totpSecret);
            _adminActivityFactory.Create(db, admin, ActivityType.TFATOTPAdded);
            var id = admin.Id;
            var changes = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(id, changes));
        }
    }
}
