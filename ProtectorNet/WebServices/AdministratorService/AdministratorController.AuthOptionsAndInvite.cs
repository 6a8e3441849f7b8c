using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.RealTime;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Http.Extensions;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Auth;
using ProtectorNet.Licensing.Abstract;

namespace ProtectorNet.WebServices.AdministratorService
{
    public partial class AdministratorController : SydeRo
    {
        /// <response code="200">Returns if API has been configured to support <see cref="AuthenticationMethod"/>s</response>
        /// <response code="401">If request unauthorized (JWT or Cookie is missing, incorrect or expired).</response>
        /// <response code="403">If insufficient permission to query, or license does not allow access to this API</response>
        /// <response code="404">If customer is not found</response>
        [HttpGet("/api/Administrators/AuthOptions")]
        public async Task<IActionResult> QueryAuthOptions()
        {
            var session = await GetAdminSession();
            await using var db = await GetDb();
            var customer = await db.Customers.FirstOrDefaultAsync(e => e.Id == session.CustomerId);
            if (customer is null || !_authConfigManager.TryGetConfig(session.TenantId, out var config))
            {
                return NotFound();
            }
            var response = new AuthOptionsResponse
            {
                Methods = new List<AuthenticationMethod>
                {
                    AuthenticationMethod.Token
                },
                InvitationsEnabled = config.EnableInvitations,
                InvitationDuration = config.InviteDuration,
                MinPasswordLength = config.Local.MinPasswordLength,
                MaxPasswordLength = config.Local.MaxPasswordLength,
                PasswordRequirements = config.Local.PasswordRequirements,
                PasswordExpiry = config.Local.PasswordExpiry,
                EnableTOTP = config.TFA.EnableTOTP,
                EnableWebAuthn = config.TFA.EnableWebAuthn,
            };
            if (config.Local.Enabled)
                response.Methods.Add(AuthenticationMethod.Local);
            // customer-based active directory
            if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.LDAP)
                && customer.LDAPEnabled && customer.AllowLDAPAuthentication)
                response.Methods.Add(AuthenticationMethod.Ldap);
            if (config.OAuth.Any(e => e.Enabled))
            {
                response.Methods.Add(AuthenticationMethod.OAuth);
                response.OAuthProviders = config.OAuth
                    .Where(e => e.Enabled)
                    .Select(e => new OAuthProviderOption
                    {
                        Id = e.Id,
                        Name = e.Name,
                    }).ToList();
            }
            return Ok(new GenericFindResponse<AuthOptionsResponse>(response));
        }
        /// <summary>
        /// Resends invitation to an administrator.  Fails if no Email set for administrator.
        /// </summary>
        /// <response code="200">Returns if invitation email sent successfully.  If SMTP not configured or enabled, email is recorded for later sent.</response>
        /// <response code="400">Returns if invite email fails to send.  Server should retry when service is reestablished.</response>
        /// <response code="401">If request unauthorized (JWT or Cookie is missing, incorrect or expired).</response>
        /// <response code="403">If insufficient permission to query</response>
        /// <response code="404">If Administrator is not found</response>
        [HttpPost("/api/Administrators/{id}/ResendRegistrationLink")]
        public async Task<IActionResult> ResendRegistrationLink([FromRoute] int id)
        {
            await using var db = await GetDb();
            var session = await GetAdminSession();
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var config))
            {
                return NotFound();
            }
            var customer = await db.Customers.FirstOrDefaultAsync(a => a.Id == session.CustomerId);
            if (customer is null)
                return ReturnNotFoundError("customer", session.CustomerId);
            var smtpConfig = await _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);
            if (smtpConfig is null)
                return await ReturnValidationError(id, new ValidationResult(Validation.EmailRequiredForInvites));
            var administrators = db.Administrators
                .Include(a => a.Credentials)
                .Include(e => e.SecurityGroups)
                .ThenInclude(e => e.SecurityGroup)
                .FilterGlobalByPermission(session, Permissions.Edit_Administrators)
                .BindCustomer(session.CustomerId);
            var admin = await administrators
                .Where(a => a.Id == id)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();
            if (admin is null)
                return new NotFoundObjectResult(id);
            // ensure invitation is still valid
            if (admin.InviteExpiry < _timeProvider.UtcNow())
            {
                admin.InviteExpiry = _timeProvider.UtcNow().AddDays(config.InviteDuration);
                await db.SaveChangesAsync();
            }
            string webAddress = !string.IsNullOrEmpty(customer.WebAddress) ?
                customer.WebAddress : Request.GetTypedHeaders().Referer?.ToString() ?? $"{Request.Scheme}://{Request.Host}{Request.PathBase}/";
            if (admin.InviteExpiry is null)
                return new NotFoundObjectResult(id);
            await smtpConfig.SendEmail(BuildNewEnrollmentEmail(customer, admin, webAddress + "#invite/" + admin.InviteKey, admin.InviteExpiry.Value, smtpConfig));
            return new OkObjectResult(new AddAdministratorResponse
            {
                Id = admin.Id,
            });
        }
    }
}
