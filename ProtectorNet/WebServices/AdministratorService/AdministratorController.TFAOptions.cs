/*
 * Two endpoints start second-factor enrollment for the signed-in administrator. Each reads the
 * admin session and the tenant's auth config first, and returns NotFound when that factor type is
 * disabled. The security-key endpoint builds registration options, stores their JSON in the HTTP
 * session and returns the same JSON. The authenticator-app endpoint stores a random secret's raw
 * bytes in the session and returns it Base32-encoded. Both refuse when a factor already exists.
 */
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using OtpNet;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.AdministratorService
{
    public partial class AdministratorController : SydeRo
    {
        #region user entry

        [HttpPost("/api/Administrators/FIDO2/Options")]
        public async Task<IActionResult> GetFIDO2Options()
        {
            var session = await GetAdminSession();
            await using var db = await GetDb();
            // Only the first "Update_Security" entry counts. A missing entry, or an Allow that is
            // false or null, makes priv?.Allow != true, so only system admins pass then.
            var priv = session.GetPrivileges().Where(e => e.PermissionId == "Update_Security").FirstOrDefault();
            if (session.IsSysAdmin == false && priv?.Allow != true)
                return BadRequest("Not Allowed. Please Contact Your System Admin.");

            if (!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig) || !authConfig.TFA.EnableWebAuthn)
                return NotFound();

            var user = new Fido2User
            {
                Id = BitConverter.GetBytes(session.AdministratorId),
                Name = session.Email,
                DisplayName = session.FullName
            };

            // Only AuthenticatorId is read, and any non-null value means a key exists. A missing
            // or soft-deleted administrator yields null here, so the request still continues.
            var authenticatorId = await db.Administrators.FilterSoftDeleted().Where(e => e.Id == session.AdministratorId).Select(e => e.AuthenticatorId).FirstOrDefaultAsync();
            if (authenticatorId != null)
                return NotFound();

            var authenticatorSelection = new AuthenticatorSelection
            {
                RequireResidentKey = false,
                UserVerification = UserVerificationRequirement.Preferred
            };

            var clientInputs = new AuthenticationExtensionsClientInputs() { Extensions = true, UserVerificationMethod = true };
            var fidoProvider = await _fidoProvider.GetFidoProvider(session.TenantId, session.CustomerId);
            // The exclude list is empty, so no existing credential is excluded, and no attestation
            // is requested.
            var optionsRequiestFIDO = fidoProvider.RequestNewCredential(new RequestNewCredentialParams { User = user, ExcludeCredentials = new System.Collections.Generic.List<PublicKeyCredentialDescriptor>(), AuthenticatorSelection = authenticatorSelection, AttestationPreference = AttestationConveyancePreference.None, Extensions = clientInputs });
            HttpContext.Session.Set("fido2.attestationOptions", optionsRequiestFIDO.ToJson());
            return Ok(optionsRequiestFIDO.ToJson());
        }

        #endregion user entry

        [HttpGet("/api/Administrators/TOTP/Options")]
        public async Task<IActionResult> GetTOTPSecret()
        {
            var session = await GetAdminSession();

            await using var db = await GetDb();
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig) || !authConfig.TFA.EnableTOTP)
                return NotFound();

            var administrator = await db.Administrators
                .Include(e => e.Credentials)
                .Include(e => e.Authenticator)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == session.AdministratorId && e.CustomerId == session.CustomerId);

            if (administrator == null)
                return NotFound();

            // LDAP-based logins are rejected before the enrollment check, so they always get this
            // message.
            if (administrator.AuthenticationMethod == AuthenticationMethod.Ldap ||
                administrator.AuthenticationMethod == AuthenticationMethod.LDAPAndIDP)
            {
                return await BaseController.ReturnValidationError(null, [new ValidationResult(
                            $"Two factor authentication not supported by authentication method {administrator.AuthenticationMethod}")
                    ]);
            }

            // Either an authenticator-app hash or a registered security key blocks a new secret.
            if (!string.IsNullOrEmpty(administrator.Credentials.TOTPHash) || administrator.AuthenticatorId != null)
            {
                return await BaseController.ReturnValidationError(null, [new ValidationResult(
                        $"Administrator already has two factor enrolled.")
                    ]);
            }

            // Otp.NET defaults to 20 bytes, which Base32 encodes as 32 characters (20 × 8 / 5).
            var key = KeyGeneration.GenerateRandomKey();
            HttpContext.Session.Set("tfa:totpSecret", key);

            return Ok(new ValueResponse<string>(Base32Encoding.ToString(key)));
        }
    }
}
