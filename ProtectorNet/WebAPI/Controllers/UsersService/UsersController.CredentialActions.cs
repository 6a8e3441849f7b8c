/*
 * Administrator endpoints on UsersController that disable or enable a person's card, email a
 * mobile enrollment invite and refresh a BLE mobile credential. Each action opens its own database
 * context and admin session. It then finds the user by walking the customer's non-deleted
 * partitions to their user links, keeping only links the session may edit under UsersEdit, and
 * taking the non-deleted user with the requested id. A user outside the caller's reach therefore
 * comes back as 404 rather than 403. The enable and disable actions then run a stricter check
 * across all of the user's partitions. They save the change with an audit record, push the card to
 * the external lock service and fire one automation trigger per partition the user belongs to.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.WebAPI.Common.DTOs;
using WebAPI = ProtectorNet.WebAPI.Common.DTOs;
using System.Net.Http.Headers;
using ProtectorNet.Email;
using ProtectorNet.EmailConfig;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Linking.Triggers;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public partial class UsersController : SydeRo
    {
        /// <summary>
        /// Disable a user credential
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="siteCode">The Site Code</param>
        /// <param name="cardNumber">Card Number</param>
        /// <response code="200">The credential was successfully disabled</response>
        /// <response code="400">Invalid request</response>
        /// <response code="404">The user or the credential was not found</response>
        /// <response code="403">Invalid permission to access resource</response>
        [RequiresAccessToAnyPartition(Permissions.Edit_Users)]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [HttpPost("/api/Users/{userId}/Credentials/{siteCode}/{cardNumber}/Disable")]
        public async Task<ActionResult<GenericUpdateResponse>> DisableUserCredential([FromRoute] int userId,
            [FromRoute] int siteCode, [FromRoute] uint cardNumber)
        {
            // The context is disposed when the action returns, so the query, the save and every
            // trigger below, which all share it, must complete inside this method.
            using var db = await GetDb();

            var session = await GetAdminSession();
            // Cards and Partitions are included because both are read in memory below: Cards to
            // find the credential, Partitions for the permission check and the per-partition
            // triggers. A user linked through several partitions yields several rows, and
            // FirstOrDefaultAsync keeps one.
            var user = await db.Partitions.
                BindCustomer(session.CustomerId).
                FilterSoftDeleted().
                Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Cards).
                Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Partitions).
                SelectMany(a => a.Users).
                FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Edit_Users).
                Select(a => a.User).
                FilterSoftDeleted().
                Where(a => a.Id == userId).
                FirstOrDefaultAsync();

            if (user == null)
                return new NotFoundObjectResult(userId);

            // Matching runs over the loaded cards and skips soft-deleted ones; if two live cards
            // share the site code and number, the first is used. Example: route values 12 and
            // 34567 that match nothing return the NotFound body "12-34567".
            var credential = user.Cards.Where(a => a.SiteCode == siteCode && a.CardNumber == cardNumber && a.DeletedOn == null).FirstOrDefault();

            if (credential == null)
                return new NotFoundObjectResult($"{siteCode}-{cardNumber}");

            // Run a permissions result
            if (!session.IsSysAdmin)
            {
                var permissionResults = new PermissionResult(session, Permissions.Edit_Users);
                // Unless the caller has global allow, the edit is refused when the user is
                // explicitly denied, or when any one of the user's partitions is missing from the
                // allow list or present in the deny list. Example: a user in partitions 3 and 5,
                // with the caller allowed only on 3, is refused here even though the query above
                // found the user through partition 3.
                if (!permissionResults.GlobalAllow && (permissionResults.ActorDeny.Contains(user.Id) ||
                                                       user.Partitions.Any(e =>
                                                           !permissionResults.PartitionAllow.Contains(e.PartitionId) ||
                                                           permissionResults.PartitionDeny.Contains(
                                                               e.PartitionId))))
                    return await ReturnValidationError(userId,
                        new ValidationResult(Lang.Validation.CredentialDisableDenied));
            }

            // The flag is set on the tracked card and the user's audit fields are stamped, so the
            // one SaveChangesAsync call writes the card, the user and the activity together.
            credential.Disabled = true;
            user.UpdatedBy = session.AdministratorId;
            user.UpdatedOn = _timeProvider.UtcNow();
            // The activity record is added to this context before saving, so it is persisted in
            // the same save and counted in changeCount.
            _adminActivityFactory.Create(db, user, CommonActors.ActivityType.DisabledParamForTarget, "Card", credential.FullDisplay);
            // changeCount is the number of rows written, returned to the client as Changes.
            var changeCount = await db.SaveChangesAsync();

            // The external lock service is called only after the save, with the card carrying its
            // new Disabled value.
            var response = await _odysseyDSRLink.EnableDisableDSRUserCredential(session.TenantId, credential);

            // Triggers fire one at a time, one per partition membership, and share this context. A
            // user in three partitions fires three triggers for the same card id.
            foreach (var part in user.Partitions)
                await _linkingManager.TriggerDbUser(session.TenantId, session, db, user.CustomerId, part.PartitionId,
                    user, UserDbTriggers.Updated, "CredentialDisable", credential.Id);

            return new OkObjectResult(
                new GenericUpdateResponse { Id = credential.Id, Changes = changeCount });
        }

        /// <summary>
        /// Enable a user credential
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="siteCode">The Site Code</param>
        /// <param name="cardNumber">Card Number</param>
        /// <response code="200">The credential was successfully enabled</response>
        /// <response code="400">Invalid request</response>
        /// <response code="404">The user or the credential was not found</response>
        /// <response code="403">Invalid permission to access resource</response>
        [RequiresAccessToAnyPartition(Permissions.Edit_Users)]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [HttpPost("/api/Users/{userId}/Credentials/{siteCode}/{cardNumber}/Enable")]
        public async Task<ActionResult<GenericUpdateResponse>> EnableUserCredential([FromRoute] int userId,
            [FromRoute] int siteCode, [FromRoute] uint cardNumber)
        {
            // Follows DisableUserCredential step for step. Only the flag value, the activity type,
            // the denial message and the trigger label differ.
            using var db = await GetDb();

            var session = await GetAdminSession();
            var user = await db.Partitions.
                BindCustomer(session.CustomerId).
                FilterSoftDeleted().
                Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Cards).
                Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Partitions).
                SelectMany(a => a.Users).
                FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Edit_Users).
                Select(a => a.User).
                FilterSoftDeleted().
                Where(a => a.Id == userId).
                FirstOrDefaultAsync();

            if (user == null)
                return new NotFoundObjectResult(userId);

            var credential = user.Cards.Where(a => a.SiteCode == siteCode && a.CardNumber == cardNumber && a.DeletedOn == null).FirstOrDefault();

            if (credential == null)
                return new NotFoundObjectResult($"{siteCode}-{cardNumber}");

            // Run a permissions result
            if (!session.IsSysAdmin)
            {
                // Same all-partitions rule as the disable action: one disallowed or denied
                // partition blocks the change.
                var permissionResults = new PermissionResult(session, Permissions.Edit_Users);
                if (!permissionResults.GlobalAllow && (permissionResults.ActorDeny.Contains(user.Id) ||
                                                       user.Partitions.Any(e =>
                                                           !permissionResults.PartitionAllow.Contains(e.PartitionId) ||
                                                           permissionResults.PartitionDeny.Contains(
                                                               e.PartitionId))))
                    return await ReturnValidationError(userId,
                        new ValidationResult(Lang.Validation.CredentialEnableDenied));
            }

            // Clearing the flag and stamping the user's audit fields are saved together with the
            // activity record in the single save below.
            credential.Disabled = false;
            user.UpdatedBy = session.AdministratorId;
            user.UpdatedOn = _timeProvider.UtcNow();
            _adminActivityFactory.Create(db, user, CommonActors.ActivityType.EnabledParamForTarget, "Card", credential.FullDisplay);
            var changeCount = await db.SaveChangesAsync();

            // The lock service receives the card after the save, now with Disabled false.
            var response = await _odysseyDSRLink.EnableDisableDSRUserCredential(session.TenantId, credential);

            foreach (var part in user.Partitions)
                await _linkingManager.TriggerDbUser(session.TenantId, session, db, user.CustomerId, part.PartitionId,
                    user, UserDbTriggers.Updated, "CredentialEnable", credential.Id);

            return new OkObjectResult(
                new GenericUpdateResponse { Id = credential.Id, Changes = changeCount });
        }

        /// <summary>
        /// Send a invite to the user to enroll their mobile credentials.
        /// </summary>
        /// <returns>The credential the invite was sent for.</returns>
        /// <param name="userId">The user identifier.</param>
        /// <param name="siteCode">The Site Code</param>
        /// <param name="cardNumber">Card Number</param>
        /// <response code="200">The invite was successfully sent.</response>
        /// <response code="400">Invalid request</response>
        /// <response code="404">The user or their mobile credentials were not found</response>
        [RequiresAccessToAnyPartition(Permissions.Edit_Users)]
        [HttpPost("/api/Users/{userId}/Credentials/{siteCode}/{cardNumber}/SendInvite")]
        public async Task<IActionResult> SendMobileCredentialsInvite([FromRoute] int userId, [FromRoute] int siteCode,
            [FromRoute] int cardNumber)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // No navigation collections are included here; the card and its mobile credential are
            // loaded by the separate queries below.
            var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Edit_Users)
                .Select(a => a.User).FilterSoftDeleted().Where(a => a.Id == userId).FirstOrDefaultAsync();
            if (user == null)
                return ReturnNotFoundError(nameof(userId), userId);

            // The card must belong to the found user. cardNumber arrives as an int in this action
            // and is compared against the stored card number.
            var card = await db.Cards.Where(a => a.UserId == user.Id && a.CardNumber == cardNumber && a.SiteCode == siteCode && a.DeletedOn == null)
                .FirstOrDefaultAsync();
            if (card == null)
                return ReturnNotFoundError(nameof(siteCode), $"{siteCode} - {cardNumber}");

            // A card counts as mobile only if a MobileCredential row references it. Otherwise the
            // request ends with a validation error rather than a 404.
            var mobileCred = await db.MobileCredentials.Where(a => a.CardId == card.Id)
                .FirstOrDefaultAsync();
            if (mobileCred == null)
                return await ReturnValidationError(cardNumber,
                    new ValidationResult("Credential is not a mobile credential"));
            // The loaded mobile credential is attached to the card, so both the mail builder and
            // the returned card carry it.
            card.MobileCredential = mobileCred;
            
            // FirstAsync throws if the session's customer row is absent. The customer's WebAddress
            // is used for the mail below.
            var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstAsync();

            // A null or empty registration key is treated as already enrolled, so an invite goes
            // out only while a key is still present.
            if (string.IsNullOrEmpty(mobileCred.RegistrationKey))
                return await ReturnValidationError(cardNumber,
                    new ValidationResult("Mobile credential has already been enrolled"));

            // Without an email configuration for this tenant and customer, the request stops
            // before anything is sent. The error is tied to the Username field name.
            var emailConfig = await _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);
            if (emailConfig == null)
                return await ReturnValidationError(cardNumber,
                    new ValidationResult(Lang.Validation.EmailSettingsNotConfigured, new[] { nameof(ProtectorNet.EmailConfig.EmailConfig.Username) }));
            var header = Microsoft.AspNetCore.Http.HeaderDictionaryTypeExtensions.GetTypedHeaders(Request);
            var webAddress = customer.WebAddress;

            // When the customer has no web address, the request's Referer header is used instead.
            // If that header is also absent, webAddress becomes null.
            if (string.IsNullOrEmpty(webAddress))
                webAddress = header.Referer?.ToString();

            // The message is built from the user, the card, the configured reply address and the
            // chosen web address, and sent through the configuration checked above.
            await emailConfig.SendEmail(_mobileCredentialHelper.CreateEnrollMailMessage(user,
                card, emailConfig.ReplyAddress, card.MobileCredential.HasVisitorAccessLink ? 0 : 1, webAddress));

            // The response body is the card entity itself, with its MobileCredential attached.
            return Ok(card);
        }
        
        /// <summary>
        /// Refreshes a user's WaveLynx BLE credentials
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <response code="200">Credentials returned</response>
        /// <response code="404">The user or their mobile credential was not found</response>
        [HttpPost("/api/Users/{userId}/WavelynxBLECredentials/refresh")]
        public async Task<IActionResult> RefreshWavelynxBLECredential([FromRoute]int userId)
        {

            using var db = await GetDb();
            var session = await GetAdminSession();
            // Only the user's Partitions are included; the card query below loads the
            // MobileCredential itself.
            var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .Include(e => e.User).ThenInclude(e => e.Partitions)
                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Edit_Users)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .Where(a => a.Id == userId)
                .FirstOrDefaultAsync();

            if (user == null)
                return ReturnNotFoundError(nameof(userId), userId);

            // Only live cards of type Mobile that have a credential row qualify. With no ordering,
            // a user holding several such cards gets whichever one the database returns first.
            var card = db.Cards.Include(a => a.MobileCredential).Where(e =>
                e.UserId == userId && e.DeletedOn == null && e.CredentialType == CommonActors.CredentialType.MobileCredential && e.MobileCredential != null).FirstOrDefault();
            // The query already requires MobileCredential to be present, so both conditions lead
            // to the same 404 with a fixed message.
            if (card == null || card.MobileCredential == null)
                return ReturnNotFoundError(nameof(userId), "User does not have any card assigned to them");

            // A new credential is generated from the device id stored on the card's mobile
            // credential and is returned directly as the response body.
            return Ok(await _mobileCredentialHelper.GenerateWLMobileCredential(db, user, card,
                card.MobileCredential.WaveBLEDeviceId, "w-36"));
        }
    }
}
