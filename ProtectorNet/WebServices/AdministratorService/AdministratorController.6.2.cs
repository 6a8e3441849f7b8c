using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Net.Mail;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.EntityFrameworkCore;

using ProtectorNet.ModelBinder;
using ProtectorNet.Db;
using ProtectorNet.ACE;
using ProtectorNet.CommonActors;
using ProtectorNet.Config;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.DateHelpers;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Server;
using ProtectorNet.Server;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.Database;
using LinqKit;
using ProtectorNet.Licensing;
using ProtectorNet.Auth.Utilities;
using ProtectorNet.Static.Shared.Authentication;
using ProtectorNet.Static.Shared.Core;
using ProtectorNet.Static.Shared.Requests.Admin;
using ProtectorNet.Static.Shared.Responses.Admin;
using ProtectorNet.Static.Shared.Models.Admin;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http;
using ProtectorNet.WebAPI.Utilities;
using ProtectorNet.Notifications.Templates;
using ProtectorNet.Controllers.Utilities;
using Microsoft.FeatureManagement;
using ProtectorNet.Auth.Abstract.Get;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.Auth.Utilities.Password;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.STID.Server;
using Fido2NetLib.Objects;
using Fido2NetLib;
using System.Threading;
using System.Collections.Concurrent;
using ProtectorNet.Extensions;
using Fido2NetLib.Serialization;
using FIDOMake = Fido2NetLib.AuthenticatorAttestationRawResponse;
using ProtectorNet.ServiceDescription;
using ProtectorNet.Utilities;
using Microsoft.AspNetCore.Hosting;
using ProtectorNet.Committees;
using ProtectorNet.WebAPI.Utilities.Attributes;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract.ViewModels;
using System.Threading.Tasks;
using ProtectorNet.WebAPI.Controllers.Gen1.Admin;

namespace ProtectorNet.WebServices.AdministratorService
{
    public partial class AdministratorController : SydeRo
    {
#if NET6_0_OR_GREATER
        [HttpPost("stc-generate")]
        public async Task<IActionResult> GenerateFIDO()
		{
            var session = await GetAdminSession();

            using var db = await GetDb();

            if(
                !_authConfigManager.TryGetConfig(session.TenantId, out var _authConfig) ||
                !_authConfig.TFA.EnableWebAuthn
            )
			{
                return NotFound();
			}

            Fido2User user = new()
            {
                Id = BitConverter.GetBytes(session.AdministratorId),
                Name = session.Email,
                DisplayName = session.FullName,
            };

            var authenticatorId = await db.Administrators.FilterSoftDeleted().Where(e => e.Id == session.AdministratorId).Select(e => e.AuthenticatorId).FirstOrDefaultAsync();

            if (authenticatorId.HasValue)
			{
                return NotFound();
			}

            var authenticatorSelection = new AuthenticatorSelection()
            {
                RequireResidentKey = false,
                UserVerification = UserVerificationRequirement.Preferred
            };

            var exts = new AuthenticationExtensionsClientInputs() { Extensions = true, UserVerificationMethod = true };

            var fido2 = await _fidoProvider.GetFidoProvider(session.TenantId, session.CustomerId);

            var options = fido2.RequestNewCredential(
                user,
                new List<PublicKeyCredentialDescriptor>(),
                authenticatorSelection,
                AttestationConveyancePreference.None,
                exts
            );

            HttpContext.Session.Set("fido2.attestationOptions", options.ToJson());

            return Ok(options.ToJson());
        }

        public async Task<IActionResult> GenerateTOTP()
		{
            var session = await GetAdminSession();

            using var db = await GetDb();

            if(
                !_authConfigManager.TryGetConfig(session.TenantId, out var _authConfig) ||
                !_authConfig.TFA.EnableTOTP
            )
			{
                return NotFound();
			} 

            var admin = await db.Administrators.Include(e => e.Credentials).Include(e => e.Authenticator).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == session.AdministratorId && e.CustomerId == session.CustomerId);

            if (admin == null)
            {
                return NotFound();
            }

            if (admin.AuthenticationMethod == AuthenticationMethod.WindowsIntegratedAuthentication || admin.AuthenticationMethod == AuthenticationMethod.AADAuthentication)
            {
                return await ReturnValidationError(
                    null,
                    new ValidationResult(
                        $"Two factor authentication not supported by authentication method " +
                        $"{admin.AuthenticationMethod.ToString()}"
                    )
                );
            }

            if(!string.IsNullOrEmpty(admin.Credentials.TOTPHash) || admin.AuthenticatorId.HasValue)
			{
                return await ReturnValidationError(
                    null,
                    new ValidationResult(
                        $"Administrator already has two factor enrolled."
                    )
                );
            }

            var secretRaw = OtpNet.KeyGeneration.GenerateRandomKey();

            HttpContext.Session.Set("tfa:totpSecret", secretRaw);

            return Ok(
                new
                {
                    Secret = OtpNet.Base32Encoding.ToString(secretRaw)
                }
            );
		}

        public async Task<IActionResult> EnrollFIDO([FromBody] FIDOMake attestationResponse, [FromServices] IMetadataService metadataRepo, CancellationToken cancellationToken)
		{
            var session = await GetAdminSession();
            using var db = await GetDb();

            if(
                !_authConfigManager.TryGetConfig(session.TenantId, out var _authConfig) ||
                !_authConfig.TFA.EnableWebAuthn
            )
			{
                return NotFound();
			}

            var jsonOptions = HttpContext.Session.Get<string>("fido2.attestationOptions");

            if (jsonOptions == null)
			{
                return BadRequest();
			}

            var options = CredentialCreateOptions.FromJson(jsonOptions);

            var admin = await db.Administrators.FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == session.AdministratorId && e.CustomerId == session.CustomerId);

            if (admin == null)
            {
                return Unauthorized();
            }

            IsCredentialIdUniqueToUserAsyncDelegate callback = async (args, cancellationToken) =>
            {
                using var db = await GetDb();
                var matchingCreds = await db.Credentials.Where(e => e.CredentialId == args.CredentialId).CountAsync();
                return matchingCreds == 0;
            };

            var fido2 = await _fidoProvider.GetFidoProvider(session.TenantId, session.CustomerId);

            var success = await fido2.MakeNewCredentialAsync(attestationResponse, options, callback, cancellationToken: cancellationToken);

            var newCred = new Credential()
            {
                ProviderType = ProviderType.FIDOKey,
                CredentialId = success.Result.CredentialId,
                CredentialType = success.Result.CredentialType,
            };

            var newAuthenticator = new AdministratorAuthenticator()
            {
                AAGUIDRaw = success.Result.Aaguid,
                Administrator = admin,
                Credentials = newCred,
            };

            db.Credentials.Add(newCred);
            db.Authenticators.Add(newAuthenticator);

            admin.Authenticator = newAuthenticator;

            db.AciTracking.Add(new AciRecord
            {
                LogCategory = LogCategory.Self,
                Changes = $"{LogCategoryText.SelfRegisteredMFA} {newAuthenticator.Id}",
                EditorEntityId = session.AdministratorId,
                TargetEntityId = session.AdministratorId,
                DomainControllerId = admin.DomainControllerId,
                TargetEntityType = AciEntityType.Administrator,
                AuthenticationType = session.AuthenticationType,
                SessionId = session.Id,
                SessionHash = session.SessionHash,
                TenantId = session.TenantId,
                CustomerId = session.CustomerId,
                HasProofOfOrigin = session.HasProofOfOrigin,
            });

            await db.SaveChangesAsync();

            HttpContext.Session.Set("fido2.attestationOptions", success);

            return Ok();
        }
#endif
    }
}
