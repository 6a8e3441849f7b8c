/*
 * Creates a new administrator for the caller's customer. The request is checked in a fixed order
 * before anything is built: model state, the customer, the tenant's auth and email configuration,
 * username and email uniqueness, language, system-admin rights and password policy. An
 * Administrator entity is then built according to the authentication method and given defaults,
 * privileges and security groups. An invite-based creation also gets a random key and an
 * enrollment email. The activity factory and InclusiveAdd run last, and the new Id is returned.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.Security;
using ProtectorNet.Utilities;
using ProtectorNet.WebAPI.Common.Exceptions;
using ActivityType = ProtectorNet.CommonActors.ActivityType;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;
using System.Security.Cryptography;
using ProtectorNet;

namespace ProtectorNet.WebServices.AdministratorService;

public partial class AdministratorController : SydeRo
{
    #region POST Requests

    /// <summary>
    /// Add a new Administrator.
    /// </summary>
    /// <example>
    /// /// Sample Request:
    /// Required Privileges: Administrator_Add
    /// Note: Request.Privileges is set to a comma separated list of values. Each value is the Actor ID of the Privilege to copy, and the Permission value corresponding to that privilege: 
    /// Example:
    /// {
    ///     "FirstName":"John",
    ///     "LastName":"Smith",
    ///     "Username":"user",
    ///     "Password":"password",
    ///     "PasswordConfirmation":"password",
    ///     "SystemAdmin":false,
    ///     "Language" : "en",
    ///     "CreationMethod" : "Manual",
    ///     "Privileges":"1,-4088,2,-4088,-3,-4088,-4,-4088,-5,-4088,-6,-4088,-7,-4088,-8,-4088,-9,-4088,-10,-4088,3,-4088,4,-4088,5,-4088,6,-4088,7,-4088,8,-4088,9,-4088,10,-4088,11,-4088,12,-4088,13,-4088,14,-4088,15,-4088,16,-4088,17,-4088,18,-4, 19, -2,20, -2, 21,-2,22,-2,23,-2,24,-2,25,-2,26,-2,27,-2,28,-2,29,-2,30,-2,31,-2,32,-2,33,-2,34,-2,35,-2,36,-2,37,-2,38,-2,39,-2,40,-2,41,-2,42,-2,43,-2,44,-2,45,-2,46,-2,47,-2,48,-2,49,-2,50,-2,51,-2,52,-2,53,-2,54,-2,55,-2,56,-2,57,-2,58,-2,59,-2,60,-2,61,-2,62,-2,63,-2,64,-2,65,-2,66,-2,67,-2,69,-24,70,3,71,3,72,3,73,4,74,5,75,5,76,4,85,-1530"
    /// }
    /// </example>
    /// <response code="200">Returned if the request was succesful.</response>
    [HttpPost("Administrator")]
    [ProducesResponseType(typeof(AddAdministratorResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    public async Task<ActionResult<AddAdministratorResponse>> AddAdministrator([FromBody] AddAdministrator request)
    {
        // Stops with the prepared error result when model binding failed, before any database
        // work.
        if (!ValidateModelState(out var invalidResult))
        {
            return invalidResult;
        }

        var db = await GetDb();
        // The session supplies the CustomerId, TenantId and IsSysAdmin values that scope every
        // check and entity below.
        var session = await GetAdminSession();

        // The customer row is needed later for LDAPEnabled and WebAddress, so it is loaded up
        // front.
        var customer = await db.Customers.FirstOrDefaultAsync(a => a.Id == session.CustomerId);
        if (customer == null) return ReturnNotFoundError("customer", session.CustomerId);

        // A tenant without an auth configuration is reported as a not-found customer.
        if (!_authConfigManager.TryGetConfig(session.TenantId, out var authConfig))
            return ReturnNotFoundError("customer", session.CustomerId);

        if (request.CreationMethod == AdminCredentialMethod.Invite && !authConfig.EnableInvitations)
            return await ReturnValidationError(request, new ValidationResult(Validation.InvitationsDisabled));

        // The email configuration is fetched for every creation method, but only invites require
        // it, because it sends the enrollment mail.
        var emailConfig = await _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);
        if (request.CreationMethod == AdminCredentialMethod.Invite && emailConfig == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.EmailRequiredForInvites));

        // Invite creations skip the confirmation check because this path stores no password for
        // them.
        if (request.CreationMethod != AdminCredentialMethod.Invite && request.Password != request.PasswordConfirmation)
            return await ReturnValidationError(request, new ValidationResult(Validation.PasswordConfirmationMismatch));

        // The match ignores case on both sides, so "User" clashes with an existing "user".
        // Soft-deleted administrators (DeletedOn set) do not count.
        if (await db.Administrators.Where(a => a.CustomerId == session.CustomerId && a.Credentials.Username.ToLower() == request.Username.ToLower() && a.DeletedOn == null).AnyAsync())
            return await ReturnValidationError(request, new ValidationResult(Validation.UsernameInUse, new[] { nameof(request.Username) }));

        // Email uniqueness is not enforced for LDAP administrators.
        if (request.AuthenticationMethod != AuthenticationMethod.Ldap && await db.Administrators.BindCustomer(session.CustomerId).FilterSoftDeleted().Where(e => e.EmailAddress.ToLower() == request.EmailAddress.ToLower()).AnyAsync())
            return await ReturnValidationError(request, new ValidationResult(Validation.AdminEmailInUse, new[] { nameof(request.EmailAddress) }));

        // A missing language falls back to the server's current culture name, for example "en-US".
        // That name must then be a key of the available languages.
        request.Language = request.Language ?? System.Globalization.CultureInfo.CurrentCulture.Name;
        if (!LanguageHelper.GetAvailableLanguages().ContainsKey(request.Language))
            return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.LanguageNotSupported, request.Language), new[] { nameof(request.Language) }));

        if (request.SystemAdmin && !session.IsSysAdmin)
            return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotSysAdmin));

        // The password policy applies only to local accounts that receive a password now.
        if (request.AuthenticationMethod == AuthenticationMethod.Local && request.CreationMethod != AdminCredentialMethod.Invite && !authConfig.Local.ValidatePassword(request.Password))
            return await ReturnValidationError(request, new ValidationResult(Validation.PasswordRequirements));

        Administrator? administrator;

        switch (request.AuthenticationMethod)
        {
            case AuthenticationMethod.Local:
            {
                // A fresh salt is created for each administrator and stored next to the encrypted
                // password. Invites leave both unset.
                var salt = CyvonixSecurityProvider.GetSalt();
                administrator = new Administrator(request.FirstName, request.LastName, request.Username, request.EmailAddress, request.SystemAdmin)
                {
                    CustomerId = session.CustomerId,
                };

                if (request.CreationMethod != AdminCredentialMethod.Invite)
                {
                    administrator.Credentials.SetPassword(CyvonixSecurityProvider.Encrypt(request.Password, salt));
                    administrator.Credentials.Salt = salt;
                    administrator.Credentials.LastUpdated = _timeProvider.UtcNow();

                    // A Temporary password's ExpiresOn is the creation instant, so it is already
                    // past at any later check. Otherwise a PasswordExpiry of, for example, 90 sets
                    // expiry 90 days out, and a value of 0 or less leaves ExpiresOn unset.
                    if (request.CreationMethod == AdminCredentialMethod.Temporary)
                        administrator.Credentials.ExpiresOn = _timeProvider.UtcNow();
                    else if (authConfig.Local.PasswordExpiry > 0)
                        administrator.Credentials.ExpiresOn = _timeProvider.UtcNow().AddDays(authConfig.Local.PasswordExpiry);
                }
                break;
            }
            case AuthenticationMethod.Ldap:
            {
                // LDAP accounts are refused unless the customer has LDAP enabled. The username is
                // passed to the constructor twice.
                if (!customer.LDAPEnabled)
                    return await ReturnValidationError(request, new ValidationResult(Validation.LDAPNotConfigured, new[] { nameof(request.AuthenticationMethod) }));

                administrator = new Administrator(request.Username, request.Username, request.SystemAdmin)
                {
                    CustomerId = session.CustomerId
                };
                break;
            }
            case AuthenticationMethod.Certificate:
            {
                administrator = new Administrator(request.Username, request.EmailAddress, request.SystemAdmin)
                {
                    CustomerId = session.CustomerId,
                    AuthenticationMethod = AuthenticationMethod.Certificate,
                };
                // Certificate accounts carry no credentials object at all.
                administrator.Credentials = null;
                break;
            }
            case AuthenticationMethod.None:
            {
                // The IP whitelist is validated only when one is supplied. The two null arguments
                // are passed as they stand.
                if (!string.IsNullOrEmpty(request.IPWhitelist))
                {
                    var validation = await ValidateIpWhitelist(db, null, null, request.IPWhitelist);

                    if (validation != ValidationResult.Success)
                        return await ReturnValidationError(request, validation);
                }

                administrator = new Administrator(request.Username, request.EmailAddress, request.SystemAdmin)
                {
                    CustomerId = session.CustomerId,
                    AuthenticationMethod = AuthenticationMethod.None,
                    IPWhitelist = request.IPWhitelist
                };
                break;
            }

            default:
                // An unhandled enum value throws rather than returning a validation error.
                throw new NotImplementedException($"Authentication Method {request.AuthenticationMethod} not implemented");
        }

        administrator.Language = request.Language;
        // Timezone comes from the server's local zone, and the date format is a fixed string.
        administrator.Timezone = TimeZoneInfo.Local.StandardName;
        administrator.DateTimeFormat = "MM/DD/YYYY";

        // Add only begins tracking the entity; the privileges and security-group links below
        // attach to it before anything else happens.
        db.Administrators.Add(administrator);

        // Request.Privileges is parsed only when a system admin creates a non-system admin. In
        // every other case it is ignored.
        if (!administrator.SystemAdmin && session.IsSysAdmin)
            db.Privileges.AddRange(ParsePrivileges(administrator, request.Privileges));

        // Only security groups that are not soft-deleted and that the caller may use under
        // Add_Administrators are returned, as ids.
        var securityGroups = await db.SecurityGroups.FilterSoftDeleted()
            .FilterGlobalByPermission(session, Permissions.Add_Administrators)
            .Where(e => request.SecurityGroups.Contains(e.Id))
            .Select(e => e.Id)
            .ToListAsync();

        // Any requested id missing from that list fails the whole request. For example, a request
        // for [3, 7] with only 3 found fails because 7 is absent, whether it is deleted,
        // nonexistent or not permitted.
        if (request.SecurityGroups.Any(e => !securityGroups.Contains(e)))
        {
            return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NotFound, "Security Group")));
        }

        // The links are built from the filtered ids, so every stored id was confirmed by the
        // query.
        administrator.SecurityGroups = securityGroups.Select(e => new SecurityGroupAdministrator
        {
            SecurityGroupId = e
        }).ToList();

        if (request.CreationMethod == AdminCredentialMethod.Invite)
        {
            var randomNumberGenerator = RandomNumberGenerator.Create();
            // 64 random bytes encode to 88 Base64 characters. The two '=' padding characters are
            // dropped, leaving 86, and '+' and '/' both become '_'.
            var keyValues = new byte[64];
            randomNumberGenerator.GetBytes(keyValues);

            administrator.InviteKey = Convert.ToBase64String(keyValues).Replace('+', '_').Replace('/', '_').Replace("=", "");
            // The invite expires InviteDuration days after creation.
            administrator.InviteExpiry = _timeProvider.UtcNow().AddDays(authConfig.InviteDuration);

            // With no web address on the customer, the link is built from the request's Referer
            // header, or from the request's own address when there is none.
            var url = !string.IsNullOrEmpty(customer.WebAddress) ? customer.WebAddress : Request.GetTypedHeaders().Referer?.ToString() ?? $"{Request.Scheme}://{Request.Host}{Request.PathBase}/";

            // The body carries the link "{url}#invite/{key}" and the invite expiry. Mail comes
            // from the configured reply address.
            var message = new System.Net.Mail.MailMessage
            {
                From = new System.Net.Mail.MailAddress(emailConfig.ReplyAddress),
                Subject = string.Format(Emails.Enrollment_Subject, Vendor.ProductName),
                Body = BuildEnrollmentEmail(customer, administrator, $"{url}#invite/{administrator.InviteKey}", administrator.InviteExpiry!.Value),
                IsBodyHtml = true
            };

            message.To.Add(administrator.EmailAddress!);
            // SendAsync is started with a null user token and is not awaited, so the method
            // continues without waiting for delivery.
            emailConfig.GetClient().SendAsync(message, null);
        }

        // The Added activity is recorded first. InclusiveAdd then runs with the
        // ChangeAdministratorPassword permission for the new administrator.
        await _adminActivityFactory.SaveLinked(db, administrator, ActivityType.Added);
        await db.InclusiveAdd(session, _privilegeCache, Permissions.ChangeAdministratorPassword, administrator);

        // The response carries only the new administrator's Id.
        return new OkObjectResult(new AddAdministratorResponse()
        {
            Id = administrator.Id
        });
    }

#endregion
}
