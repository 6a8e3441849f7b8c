/*
 * Administrator endpoints: one finishes WebAuthn registration of a security key for the signed-in
 * administrator, the other returns a filtered page of administrators. Both first resolve the admin
 * session and the database context. Registration reads the attestation options stored in the HTTP
 * session by an earlier step, verifies the browser's response through the tenant's FIDO2 provider,
 * and stores the resulting credential on the administrator's record with an activity entry.
 * Listing narrows administrators by customer and View_Administrators permission, then by ID or
 * text filters, and returns one page.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using Fido2NetLib;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.HelperTools;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AdministratorService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Administrators Service", "Manage administrators and permissions")]
    public class AdministratorController : SydeRo
    {
        public
            async Task<IActionResult>
            ValidateWebAuthenticationResponse
                (FIDOMake attestationResponse)
        {
            HCCustomSession session = await GetAdminSession();
            MainDatabaseContext db = await GetDb();

            // Returns NotFound rather than an error when the tenant has no auth config or WebAuthn
            // is off, so the endpoint appears absent.
            if (!_authConfigManager.TryGetConfig(session.TenantId,
                    out AuthConfig authConfig) || !authConfig.TFA.EnableWebAuthn)
                return NotFound();

            // This call only works after the options were placed in the session under this key;
            // without them there is nothing to verify against, hence BadRequest.
            string sessionFidoMakeOptions = HttpContext.Session.Get<string>("fido2.attestationOptions");
            if (string.IsNullOrEmpty(sessionFidoMakeOptions)) return BadRequest();
            CredentialCreateOptions? makeOptions = CredentialCreateOptions.FromJson(sessionFidoMakeOptions);

            AuthenticatorAttestationRawResponse? attestationResponseRaw =
                JsonSerializer.Deserialize<AuthenticatorAttestationRawResponse>(
                    attestationResponse.Options);

            Administrator? admin = await db.Administrators
                .Include(e => e.Authenticator).FilterSoftDeleted()
                .Where(e => e.Id == session.AdministratorId)
                .FirstOrDefaultAsync();
            // A missing or soft-deleted administrator, or one that already has an authenticator,
            // is refused, so each administrator holds at most one authenticator.
            if (admin == null || admin.Authenticator != null) return NotFound();

            var isValidCredentials = new IsCredentialIdUniqueToUserAsyncDelegate(
                delegate(IsCredentialIdUniqueToUserParams _)
                {
                    return Task.FromResult(true);
                });

            // Verify and make the credentials
            IFido2 fido2 = await _fidoProvider.GetFidoProvider(session.TenantId, session.CustomerId);
            CredentialMakeResult success =
                await fido2.MakeNewCredentialAsync(attestationResponseRaw!,
                    makeOptions!,
                    isValidCredentials);

            // The user handle's first four bytes are read as an Int32 and must equal the session's
            // administrator ID, so a credential made for another account is rejected.
            if (BitConverter.ToInt32(success.Result!.User.Id) != session.AdministratorId)
                return BadRequest();

            admin.Authenticator = new AdministratorAuthenticator
            {
                AuthenticatorId = success.Result.CredentialId,
                PublicKey = success.Result.PublicKey,
                SignatureCounter = success.Result!.Counter,
                CredType = success.Result.CredType,
                RegistrationDate = DateTime.UtcNow,
                Aaguid = success.Result.Aaguid,
                AdministratorId = session.AdministratorId
            };

            // The activity entry is added to the same context before saving, so it is written by
            // the same SaveChangesAsync call as the authenticator.
            _adminActivityFactory.Create(db, admin, ActivityType.AdminActivity);
            var r = admin.Id;
            var c = await db.SaveChangesAsync();
            // The response carries the administrator ID and the number of rows saved.
            return Ok(new GenericUpdateResponse(r, c));
        }

        public async Task<ActionResult<GenericPagedResponse<Administrator>>> GetAdmins(
            [FromBody] QueryAdministrators request)
        {
            MainDatabaseContext db = await GetDb();
            IQueryable<Administrator> query = db.Administrators.FilterSoftDeleted();
            HCCustomSession session = await GetAdminSession();

            query = query.Include(a => a.Authenticator)
                .BindCustomer(session.CustomerId)
                .FilterGlobalByPermission(session, Permissions.View_Administrators);

            // An ID filter takes precedence, and the text filters are then ignored.
            if (request.Id.HasValue)
            {
                query = query.Where(a => a.Id == request.Id.Value);
            }
            else
            {
                // Each text filter is a substring match and is skipped when blank or whitespace.
                if (!string.IsNullOrWhiteSpace(request.Username))
                    query = query.Where(a => a.Username.Contains(request.Username));

                if (!string.IsNullOrWhiteSpace(request.DisplayName))
                    query = query.Where(a => a.DisplayName.Contains(request.DisplayName));

                if (!string.IsNullOrWhiteSpace(request.Email))
                    query = query.Where(a => a.Email.Contains(request.Email));
            }

            var response = await query.QueryPage(request);
            // The caller's own record is appended when it is not on the returned page, so the
            // caller always sees themselves, even when the filters would exclude them.
            if (response.Items.All(a => a.Id != session.AdministratorId))
            {
                response.Items.Add(await session.GetAdministratorAsync(db));
            }

            return response;
        }
    }
}
