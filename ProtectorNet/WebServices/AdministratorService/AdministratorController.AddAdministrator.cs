/*
 * Handles a POST that creates an administrator for the session's customer. It loads the customer
 * and the tenant's auth config, then checks the request in turn: invitation support, email setup,
 * password confirmation, username and email uniqueness, language, sysadmin rights and password
 * rules. Next it builds the Administrator for the chosen authentication method and adds it to the
 * context with optional privileges and checked security groups. Invitations get a random key and
 * an enrollment email. Finally the Added activity goes through SaveLinked and the record through
 * InclusiveAdd, and the response returns its Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.Security;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Utilities;

namespace ProtectorNet.WebServices.AdministratorService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [ServiceDescription("Administrators Service", "Manage administrators and permissions")]
    public partial class AdministratorController : SydeRo
    {

        /// <summary>
        ///     Create an administrator account.
        /// </summary>
        [ServiceReturnType(typeof(AddAdministratorResponse))]
        [HttpPost("/api/Administrators")]
        public async Task<ActionResult<AddAdministratorResponse>> AddAdministrator([FromBody] AddAdministrator request)
        {
            // A failed model binding returns its error result before any database work.
            if (!ValidateModelState(out var modelStateResult))
                return modelStateResult;
            using var context = await GetDb();
            var session = await GetAdminSession();

            var customer = await context.Customers.FirstOrDefaultAsync(a => a.Id == session.CustomerId);
            if (customer == null)
                return ReturnNotFoundError("customer", session.CustomerId);
            // A tenant with no auth config gets the same customer not-found error as a missing
            // customer.
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig))
                return ReturnNotFoundError("customer", session.CustomerId);

            if (request.CreationMethod == AdminCredentialMethod.Invite && !authConfig.EnableInvitations)
            {
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.InvitationsDisabled));
            }

            // The email configuration is fetched for every request but is required only for
            // invites; the send further down relies on this check having rejected a null
            // configuration.
            var emailConfiguration = await _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);
            if (request.CreationMethod == AdminCredentialMethod.Invite && emailConfiguration == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.EmailRequiredForInvites));
            }

            // Invited administrators set their password later, so confirmation is compared only
            // for other creation methods.
            if (request.CreationMethod != AdminCredentialMethod.Invite && request.Password != request.PasswordConfirmation)
            {
                // this would be a bug in the frontend (if it didn't match).
                return await ReturnValidationError(request, new ValidationResult(Validation.PasswordConfirmationMismatch));
            }

            // The username match is case-insensitive, limited to the customer and skips
            // soft-deleted rows, so "Admin" clashes with a live "admin" but not with a deleted
            // one.
            if (await context.Administrators.AnyAsync(a => a.CustomerId == session.CustomerId && a.Credentials.Username.ToLower() == request.Username.ToLower() && a.DeletedOn == null))
                return await ReturnValidationError(request, new ValidationResult(Validation.UsernameInUse, new[] { nameof(request.Username) }));
            
            // LDAP administrators skip the email uniqueness check.
            if (request.AuthenticationMethod != AuthenticationMethod.Ldap)
            {
                if (await context.Administrators.BindCustomer(session.CustomerId).FilterSoftDeleted().Where(e => e.EmailAddress.ToLower() == request.EmailAddress.ToLower()).AnyAsync())
                    return await ReturnValidationError(request,
                        new ValidationResult(Validation.AdminEmailInUse, new[] { nameof(request.EmailAddress) }));
            }

            // set default parameters
            request.Language = request.Language ?? System.Globalization.CultureInfo.CurrentCulture.Name;

            // The language, defaulted to the server's current culture name, must be a key of the
            // available-languages map.
            if (!LanguageHelper.GetAvailableLanguages().ContainsKey(request.Language))
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.LanguageNotSupported, request.Language), new[] { nameof(request.Language) }));

            // Only a sysadmin session may create a system administrator.
            if (request.SystemAdmin && !session.IsSysAdmin)
                return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotSysAdmin));


            // Password rules apply only to Local accounts that are not invited, since no password
            // is supplied otherwise.
            if (request.AuthenticationMethod == AuthenticationMethod.Local && request.CreationMethod != AdminCredentialMethod.Invite && !authConfig.Local.ValidatePassword(request.Password))
                return await ReturnValidationError(request, new ValidationResult(Validation.PasswordRequirements));

            Administrator administrator = null;
            switch (request.AuthenticationMethod)
            {
                case AuthenticationMethod.Local:
                    // The salt is drawn for every Local account but stored only when a password is
                    // set below.
                    var salt = CyvonixSecurityProvider.GetSalt();
                    administrator = new Administrator(request.FirstName, request.LastName, request.Username,
                        request.EmailAddress, request.SystemAdmin)
                    {
                        CustomerId = session.CustomerId,
                    };
                    if (request.CreationMethod != AdminCredentialMethod.Invite)
                    {
                        administrator.Credentials.SetPasswordV2(CyvonixSecurityProvider.EncryptUpdate(request.Password, salt));
                        administrator.Credentials.Salt = salt;
                        administrator.Credentials.LastUpdated = _timeProvider.UtcNow();

                        // Temporary makes the password expire at the moment of creation. Otherwise
                        // a PasswordExpiry of 90 gives now plus 90 days, and 0 or less leaves
                        // ExpiresOn as constructed.
                        if (request.CreationMethod == AdminCredentialMethod.Temporary)
                            administrator.Credentials.ExpiresOn = _timeProvider.UtcNow();
                        else if (authConfig.Local.PasswordExpiry > 0)
                            administrator.Credentials.ExpiresOn = _timeProvider.UtcNow().AddDays(authConfig.Local.PasswordExpiry);
                    }

                    break;
                case AuthenticationMethod.Ldap:

                    // check configured for ldap
                    if (!customer.LDAPEnabled)
                        return await ReturnValidationError(request,
                            new ValidationResult(Validation.LDAPNotConfigured,
                                new[] { nameof(request.AuthenticationMethod) }));

                    // Username is passed in both of the first two constructor positions, where the
                    // other three-argument calls pass Username and EmailAddress.
                    administrator = new Administrator(request.Username, request.Username, request.SystemAdmin)
                    {
                        CustomerId = session.CustomerId
                    };

                    break;
                case AuthenticationMethod.SAttendanceCode:

                    administrator = new Administrator(request.Username, request.EmailAddress, request.SystemAdmin)
                    {
                        CustomerId = session.CustomerId,
                        AuthenticationMethod = AuthenticationMethod.SAttendanceCode
                    };
                    // Credentials are set to null for this method.
                    administrator.Credentials = null;
                    break;
                case AuthenticationMethod.Network:
                    // The whitelist is checked before the administrator exists, so null is passed
                    // as the record; an empty whitelist skips the check.
                    if (!string.IsNullOrEmpty(request.IPWhitelist))
                    {
                        var ipValidationResult = await ValidateIpWhitelist(context, administrator, null, request.IPWhitelist);
                        if (ipValidationResult != ValidationResult.Success)
                            return await ReturnValidationError(request, ipValidationResult);
                    }

                    administrator = new Administrator(request.Username, request.EmailAddress, request.SystemAdmin)
                    {
                        CustomerId = session.CustomerId,
                        AuthenticationMethod = AuthenticationMethod.Network,
                        IPWhitelist = request.IPWhitelist
                    };
                    break;
                default:
                    // Any other method, such as OAuth or Token, throws instead of returning a
                    // validation error.
                    throw new NotImplementedException($"Authentication Method {request.AuthenticationMethod} not implemented");
            }

            administrator.Language = request.Language;
            // Timezone and date format come from the server and a fixed string, not from the
            // request.
            administrator.Timezone = TimeZoneInfo.Local.StandardName;
            administrator.DateTimeFormat = "MM/DD/YYYY";
            administrator.DefaultDashboardId = request.DefaultDashboardId;
            context.Administrators.Add(administrator);

            // Privileges from the request are parsed only when a sysadmin creates a non-sysadmin;
            // otherwise they are ignored.
            if (!administrator.SystemAdmin && session.IsSysAdmin)
                context.Privileges.AddRange(ParsePrivileges(administrator, request.Privileges));

            // Only non-deleted groups visible under View_SecurityGroups are matched. A request for
            // [2, 7] where only 2 is visible fails the check below.
            var securityGroups = await context.SecurityGroups
                .FilterSoftDeleted()
                .FilterGlobalByPermission(session, Permissions.View_SecurityGroups)
                .Where(e => request.SecurityGroups.Contains(e.Id))
                .Select(e => e.Id)
                .ToListAsync();

            // This can return after the administrator was added to the context, but before
            // SaveLinked and InclusiveAdd run.
            if (request.SecurityGroups.Any(index => !securityGroups.Contains(index)))
            {
                return await ReturnValidationError(request, new ValidationResult(String.Format(Validation.NotFound, "Security Group")));
            }

            // The links come from the query result, so an id repeated in the request produces a
            // single link.
            administrator.SecurityGroups = securityGroups
                .Select(e => new SecurityGroupAdministrator() { SecurityGroupId = e }).ToList();

            if (request.CreationMethod == AdminCredentialMethod.Invite)
            {
                RandomNumberGenerator rng = RandomNumberGenerator.Create();
                var tokenBytes = new byte[64];
                rng.GetBytes(tokenBytes);
                // The 64 random bytes encode to 88 Base64 characters. Removing the two "=" padding
                // characters leaves 86, and '+' and '/' both become '_'.
                administrator.InviteKey = Convert.ToBase64String(tokenBytes).Replace('+', '_').Replace('/', '_').Replace("=", "");
                // InviteDuration is counted in days from now.
                administrator.InviteExpiry = _timeProvider.UtcNow().AddDays(authConfig.InviteDuration);

                // The link base is the customer's WebAddress if set, else the Referer header, else
                // a URL built from the request's scheme, host and path base.
                var baseUrl = !string.IsNullOrEmpty(customer.WebAddress) ? customer.WebAddress : this.Request.GetTypedHeaders().Referer?.ToString() ?? $"{this.Request.Scheme}://{this.Request.Host}{this.Request.PathBase}/";
                if (baseUrl.StartsWith("http://"))
                    baseUrl = "https" + baseUrl.Substring(4);
                else if (!baseUrl.StartsWith("https://"))
                    baseUrl = "https://" + baseUrl;

                // The email is sent before SaveLinked and InclusiveAdd run.
                await emailConfiguration.SendEmail(BuildNewEnrollmentEmail(customer, administrator, baseUrl + "#invite/" + administrator.InviteKey, administrator.InviteExpiry.Value, emailConfiguration));
            }

            // The Added activity is recorded with an empty string array.
            await _adminActivityFactory.SaveLinked(context, administrator, ActivityType.Added, Array.Empty<string>());
            await context.InclusiveAdd(session, _privilegeCache, Permissions.Add_Administrators, administrator);

            return new OkObjectResult(new AddAdministratorResponse
            {
                Id = administrator.Id
            });
        }
    }
}
