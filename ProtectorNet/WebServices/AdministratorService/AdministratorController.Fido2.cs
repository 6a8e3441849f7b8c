/*
 * Registers one FIDO2 security key for the signed-in administrator. It loads the attestation
 * options stored earlier in the session, parses the browser's raw attestation, and has the
 * tenant's Fido2 provider verify the two together. The key is attached only if the administrator
 * exists, is not soft-deleted, has no key yet, and the verified user handle matches the session's
 * administrator id. The new key and an activity record are saved in one SaveChangesAsync call, and
 * the context is disposed in finally on every path.
 */
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Db;
using System;
using ProtectorNet.CommonActors;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AdministratorService
{
    public partial class AdministratorController : SydeRo
    {
        [HttpPost("/api/Administrators/FIDO2")]
        public async Task<IActionResult> MakeFIDO2Credential(
            [FromBody] FIDOMake attestationResponse,
            [FromServices] IMetadataService metadataRepo,
            CancellationToken cancellationToken)
        {
            HCCustomSession session = await GetAdminSession();
            MainDatabaseContext? db = null;
            try
            {
                db = await GetDb();
                // Returns 404 when the tenant has no auth config or WebAuthn is off, so the
                // endpoint looks absent rather than forbidden.
                if (!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig) || !authConfig.TFA.EnableWebAuthn)
                    return NotFound();

                // An earlier options request must have stored these under this session key,
                // because they hold the challenge the attestation is checked against.
                var jsonoptions = HttpContext.Session.Get<string>("fido2.attestationOptions");
                if (string.IsNullOrEmpty(jsonoptions)) return BadRequest();

                var options = CredentialCreateOptions.FromJson(jsonoptions);
                var response = JsonSerializer.Deserialize<AuthenticatorAttestationRawResponse>(attestationResponse.Options);

                Administrator authenticatedAdmin = await db.Administrators
                    .Include(e => e.Authenticator)
                    .FilterSoftDeleted()
                    .Where(e => e.Id == session.AdministratorId).FirstOrDefaultAsync();

                // An administrator holds at most one authenticator, so a second registration gets
                // 404, as does a missing or soft-deleted administrator.
                if (authenticatedAdmin == null || authenticatedAdmin.Authenticator != null)
                    return NotFound();

                // 2. Verify and make the credentials
                IsCredentialIdUniqueToUserAsyncDelegate callback = async (IsCredentialIdUniqueToUserParams argsX, System.Threading.CancellationToken cancellationToken) =>
                {
                    return true;
                };

                // The Fido2 provider is resolved per tenant and customer.
                var fido = await _fidoProvider.GetFidoProvider(session.TenantId, session.CustomerId);

                // The first four bytes of the verified user handle are read as an Int32 in machine
                // byte order. For example, bytes 2A 00 00 00 give 42 on a little-endian host, and
                // that value must equal the session's administrator id or the request gets 400.
                var success = await fido.MakeNewCredentialAsync(new MakeNewCredentialParams { AttestationResponse = response, OriginalOptions = options, IsCredentialIdUniqueToUserCallback = callback });

                //VALIDATE that the created credential is equal to the administrator Id, if not return a bad request
                if (BitConverter.ToInt32(success.User.Id) != session.AdministratorId)
                    return BadRequest();

                authenticatedAdmin.Authenticator = new AdministratorAuthenticator
                {
                    AuthenticatorId = success.Id,
                    PublicKey = success.PublicKey,
                    SignatureCounter = success.SignCount,
                    CredType = success.Type.ToString(),
                    RegistrationDate = DateTime.UtcNow,
                    Aaguid = success.AaGuid,
                    AdministratorId = session.AdministratorId,
                };

                // The activity is added to the same context before saving, so the key and its log
                // entry are committed together.
                _adminActivityFactory.Create(db, authenticatedAdmin, ActivityType.Modified);

                int administratorId = authenticatedAdmin.Id;
                // The count of rows written is returned alongside the administrator id.
                int result = await db.SaveChangesAsync();

                return Ok(new GenericUpdateResponse(administratorId, result));
            }
            finally
            {
                // The check is needed because db stays null if GetDb throws.
                if (db is not null)
                    db.Dispose();
            }
        }
    }
}
