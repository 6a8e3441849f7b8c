/*
 * HTTP actions for a tenant user's mobile credentials and visitor passes: listing and editing
 * visitor passes, reading a credential's registration token, enrolling and updating a credential,
 * and sending a test push. Each action opens the tenant database with GetDb and reads the admin
 * session first. Most actions then resolve the user only inside the session's customer, skipping
 * soft-deleted partitions and users and applying a permission filter; a user outside that scope
 * gives the same not-found result as a missing id. Checked requests are then handed to
 * IMobileCredentialHelper, while the test push goes straight through the injected SignalR client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.EmailConfig;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.MobileCredentialService;
using ProtectorNet.WebServices;
using DoorType = ProtectorNet.CommonActors.DoorType;

namespace ProtectorNet.WebAPI.Controllers.MobileCredentialService;

/// <summary>
/// Compared with the cookie and API key schemes, this controller also accepts the odysseykey
/// authentication scheme.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class MobileCredentialController : SydeRo
{
    private readonly IDatabaseOperations _dbOperations;
    private readonly IEmailConfigManager _emailConfigManager;
    private readonly AuthOptions _authOptions;
    private readonly IMobileCredentialHelper _mobileCredentialHelper;
    /// <summary>
    /// In this class only TestPushNotification reads this client, and it treats a null or
    /// disconnected client as a deployment that is not linked.
    /// </summary>
    private readonly ObsidianSignalRClientV2 _obsidianSignalRClientV2;

    public MobileCredentialController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IDatabaseOperations databaseOperations,
        AuthOptions authOptions, IEmailConfigManager emailConfigManager, IMobileCredentialHelper mobileCredentialHelper,
        IPrivilegeCache privilegeCache, ObsidianSignalRClientV2 obsidianSignalRClientV2)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _mobileCredentialHelper = mobileCredentialHelper;
        _authOptions = authOptions;
        _dbOperations = databaseOperations;
        _emailConfigManager = emailConfigManager;
        _obsidianSignalRClientV2 = obsidianSignalRClientV2;
    }

    /// <summary>
    /// The plain route leaves permission null, so the user filter falls back to View_Users. The
    /// ByPrivilege route lets the caller name the permission checked on the user's partition
    /// instead.
    /// </summary>
    [HttpGet("/api/Users/{userId}/VisitorPasses")]
    [HttpGet("/api/USers/{userId}/ByPrivilege/{permission}/VisitorPasses")]
    [ServiceReturnType(typeof(GenericPagedResponse<Door>))]
    public async Task<IActionResult> QueryVisitorPasses([FromRoute] int userId, [FromRoute] Permissions? permission, [FromQuery] QueryVisitorAccessLink request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // A zero id is answered as a validation error before any query runs, not as not-found.
        if (userId == 0)
            return await ReturnValidationError(userId, new ValidationResult(Lang.Validation.UserNotFound));

        var user = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .SelectMany(a => a.Users)
            .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, permission ?? Permissions.View_Users)
            .Select(a => a.User)
            .FilterSoftDeleted()
            .Where(a => a.Id == userId)
            .FirstOrDefaultAsync();

        if (user == null)
            return ReturnNotFoundError(nameof(userId), userId);

        // Only passes whose mobile credential's card belongs to the route user and whose reader is
        // not soft-deleted are kept. The door comes from the reader's inside door, then its
        // outside door, else Id 0 with DoorType.Unknown.
        var query = db.VisitorAccessLink
            .Include(e => e.MobileCredential)
                .ThenInclude(e => e.Card)
            .Include(e => e.Reader)
                .ThenInclude(e => e.InsideDoor)
            .Where(a => a.MobileCredential != null && a.MobileCredential.Card.UserId == userId && a.Reader.DeletedOn == null)
            .Select(e => new VisitorAccessLinkInfo
            {
                Id = e.Id,
                Identifier = e.Identifier,
                DoorId = e.Reader.InsideDoor != null ? e.Reader.InsideDoor.Id : (e.Reader.OutsideDoor != null ? e.Reader.OutsideDoor.Id : 0),
                DoorType = e.Reader.InsideDoor != null ? e.Reader.InsideDoor.DoorType : (e.Reader.OutsideDoor != null ? e.Reader.OutsideDoor.DoorType : DoorType.Unknown),
                Reader = e.Reader,
                ExpiresOn = e.ExpiresOn,
                StartedOn = e.StartedOn,
                NumOfUses = e.NumOfUses,
                ReaderName = e.Reader.Name,
                Disabled = e.Disabled,
                CreatedOn = e.CreatedOn
            });

        // A null request or IsActive true lists active passes: enabled and not yet expired.
        // IsActive false lists the rest. For example, an enabled pass that expired an hour ago
        // appears only when IsActive is false.
        if (request != null && !request.IsActive)
            query = query.Where(e => e.Disabled || e.ExpiresOn < DateTime.UtcNow);
        else query = query.Where(e => !e.Disabled && e.ExpiresOn >= DateTime.UtcNow);

            // Pages are built with ascending ExpiresOn as the ordering definition, so the passes
            // expiring soonest come first.
            return Ok(await DefaultPagedResponse(query, request!, new OrderByDefinition(OrderByDirection.Ascending, "ExpiresOn")));
    }

    [HttpPut("/api/Users/{userId}/VisitorPass/{id}")]
    [HttpPut("/api/USers/{userId}/ByPrivilege/{permission}/VisitorPass/{id}")]
    public async Task<IActionResult> UpdateVisitorPass([FromRoute] int userId, [FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // The user must be visible to the session under View_Users within the session's customer.
        var user = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .SelectMany(a => a.Users)
            .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
            .Select(a => a.User)
            .FilterSoftDeleted()
            .Where(a => a.Id == userId)
            .FirstOrDefaultAsync();

        if (user == null)
            return ReturnNotFoundError(nameof(userId), userId);

        // The pass must hang off a mobile credential whose card belongs to the route user.
        // MobileCredential is included because the duration checks below read
        // VisitorPassMaxDuration from it.
        var visitorPass = await db.VisitorAccessLink
            .Include(e => e.MobileCredential)
            .Where(e => e.Id == id && e.MobileCredential != null && e.MobileCredential.Card.UserId == userId)
            .FirstOrDefaultAsync();

        if (visitorPass == null)
            return ReturnNotFoundError(nameof(id), id);

        // Property names are compared in lower case, so NumOfUses and numofuses both match. The
        // first non-null value must parse as an integer of zero or more. When the property is
        // present but every value is null, the string is null, TryParse fails, and the request is
        // rejected.
        if (request.Properties.Where(e => e.Name.ToLower() == "numofuses").Any())
        {
            string numOfUses = request.Properties.Where(e => e.Name.ToLower() == "numofuses" && e.Value != null).Select(e => e.Value).FirstOrDefault()?.ToString();
            if(!int.TryParse(numOfUses, out var parsedNumOfUses) || parsedNumOfUses < 0) 
                return await ReturnValidationError(request, new ValidationResult("Number Of Uses can not be less than 0"));
        }

        // A new start is parsed and adjusted to UTC. It may not lie in the past or after the
        // pass's stored ExpiresOn.
        if(request.Properties.Where(e => e.Name.ToLower() == "startedon").Any())
        {
            if (!DateTime.TryParse(request.Properties.Where(e => e.Name.ToLower() == "startedon" && e.Value != null).Select(e => e.Value).FirstOrDefault()?.ToString(), null, DateTimeStyles.AdjustToUniversal, out DateTime startedDate))
                return await ReturnValidationError(request, new ValidationResult("Invalid start date."));
            if (startedDate < DateTime.UtcNow || startedDate > visitorPass.ExpiresOn)
                return await ReturnValidationError(request, new ValidationResult("Invalid start date. Past dates are not allowed."));

            // Days counts only whole days. With a maximum of 7, a start 7 days 23 hours before
            // expiry gives 7 and passes, while 8 days gives 8 and is rejected. A null maximum
            // makes the comparison false, so there is no limit.
            TimeSpan? timeDiff = visitorPass.ExpiresOn - startedDate;
            if(timeDiff.Value.Days > visitorPass.MobileCredential.VisitorPassMaxDuration && visitorPass.MobileCredential.VisitorPassMaxDuration != null)
                return await ReturnValidationError(request, new ValidationResult("Visitor Pass can not exceed maximum allowed duration"));
        }

        // A new expiry is checked against the stored StartedOn, not against a startedon sent in
        // the same request. In the same way, the start check above uses the stored expiry.
        if(request.Properties.Where(e => e.Name.ToLower() == "expireson").Any())
        {
            if (!DateTime.TryParse(request.Properties.Where(e => e.Name.ToLower() == "expireson" && e.Value != null).Select(e => e.Value).FirstOrDefault()?.ToString(), null, DateTimeStyles.AdjustToUniversal, out DateTime expiresOn))
                return await ReturnValidationError(request, new ValidationResult("Invalid expiration date."));
            if (expiresOn < DateTime.UtcNow || expiresOn < visitorPass.StartedOn)
                return await ReturnValidationError(request, new ValidationResult("Invalid expiration date. Past dates are not allowed."));

            // The same whole-day rule applies, measured from the stored start to the new expiry.
            TimeSpan? timeDiff = expiresOn - visitorPass.StartedOn;
            if(timeDiff.Value.Days > visitorPass.MobileCredential.VisitorPassMaxDuration && visitorPass.MobileCredential.VisitorPassMaxDuration != null)
                return await ReturnValidationError(request, new ValidationResult("Visitor Pass can not exceed maximum allowed duration"));
        }
        

        // Up to here the properties are only validated. The helper gets the tracked pass and the
        // whole request.
        var visitorAccessLink = await _mobileCredentialHelper.UpdateVisitorAccess(
          db, session, Request, user, visitorPass, request);

        return Ok(visitorAccessLink);
    }

    [HttpGet("/api/Users/{userId}/MobileCredential/{cardId}/RegistrationToken")]
    public async Task<IActionResult> QueryRegistrationTokenByMobileCredential([FromRoute] int userId, [FromRoute] int cardId)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Only system administrators may read a registration token. Other sessions get a
        // validation error keyed on their administrator id.
        if (!session.IsSysAdmin)
            return await ReturnValidationError(session.AdministratorId, new ValidationResult(Lang.Validation.AdminNotSysAdmin, new List<string> { "SystemAdmin" }));


        if (userId == 0)
            return ReturnNotFoundError(nameof(userId), userId);

        // Ownership is checked through the card: it must not be soft-deleted and must belong to
        // the route user.
        var cred = await db.Cards
                .FilterSoftDeleted()
                .Where(x => x.Id == cardId && x.UserId == userId)
                .FirstOrDefaultAsync();

        if (cred == null)
            return ReturnNotFoundError(nameof(cred), cred);

        // The credential row is matched by card id and by one of the two mobile credential types.
        // A card of any other type therefore yields not-found even when it belongs to the user.
        var mobileCred = await db.MobileCredentials
            .Where(x => x.CardId == cardId
                && (x.Card.CredentialType == CredentialType.MobileCredential || x.Card.CredentialType == CredentialType.WLMobileCredential))
            .FirstOrDefaultAsync();

        if (mobileCred == null)
            return ReturnNotFoundError(nameof(mobileCred), mobileCred);

        // A credential that exists but has a null or empty key is reported as not-found, the same
        // as a missing credential.
        if (string.IsNullOrEmpty(mobileCred.RegistrationKey))
            return ReturnNotFoundError(nameof(mobileCred.RegistrationKey), mobileCred.RegistrationKey);

        return Ok(new { Data = mobileCred.RegistrationKey });
    }

    [HttpPost("/api/Users/{userId}/MobileCredential")]
    public async Task<IActionResult> Enroll([FromRoute] int userId, [FromBody] EnrollDeviceRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // The user is loaded with its partitions included, and only where the session holds
        // View_Users on the user's partition.
        var user = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .SelectMany(a => a.Users)
            .Include(e => e.User)
                .ThenInclude(e => e.Partitions)
            .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
            .Select(a => a.User)
            .FilterSoftDeleted()
            .Where(a => a.Id == userId)
            .FirstOrDefaultAsync();

        if (user == null)
            return ReturnNotFoundError(nameof(userId), userId);

        if (string.IsNullOrEmpty(user.Email) && string.IsNullOrEmpty(request.Email))
            return await ReturnValidationError(request, new ValidationResult("User requires email set to enroll mobile credential"));

        // The configuration task is not awaited. Reading Result below blocks until the lookup
        // completes.
        Task<EmailConfig.EmailConfig> emailConfig = _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);

        if (emailConfig.Result == null)
            return ReturnNotFoundError("Email Settings not configured", userId);

        // A non-empty request e-mail replaces the address on the tracked user before the helper
        // runs.
        if (!string.IsNullOrEmpty(request.Email))
            user.Email = request.Email;

        // Without a visitor access link, the maximum duration is forced to 0. With one, it must
        // lie between 1 and 365 days: 0 or 400 is rejected, and 30 is accepted.
        request.VisitorPassMaxDuration = request.HasVisitorAccessLink == false ? 0 : request.VisitorPassMaxDuration;
        if (request.HasVisitorAccessLink)
        {
            int MAX_DURATION_DAYS = 365; int MIN_DURATION_DAYS = 1;
            if (request.VisitorPassMaxDuration < MIN_DURATION_DAYS || request.VisitorPassMaxDuration > MAX_DURATION_DAYS)
                return await ReturnValidationError(request, 
                    new ValidationResult(string.Format(Validation.DurationMinMax, MIN_DURATION_DAYS, MAX_DURATION_DAYS, PropName.Prop_Days)));
        }

        var card = await _mobileCredentialHelper.EnrollMobileCredential(db, session, Request, user, request.Name, request.HasVisitorAccessLink, request.PinNumber, request.VisitorPassMaxDuration);
        
        return Ok(card);
    }

    [HttpPost("/api/Users/{userId}/MobileCredential/{id}/TestPush")]
    public async Task<IActionResult> TestPushNotification([FromRoute] int userId, [FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var user = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .SelectMany(a => a.Users)
            .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
            .Select(a => a.User)
            .FilterSoftDeleted()
            .Where(a => a.Id == userId)
            .FirstOrDefaultAsync();

        if (user == null)
            return ReturnNotFoundError(nameof(userId), userId);

        // The route id is a card id. The credential must sit on a card of the route user, whatever
        // its credential type.
        var mobileCred = await db.MobileCredentials
                .Where(x => x.CardId == id && x.Card.UserId == userId)
                .FirstOrDefaultAsync();

        if (mobileCred == null)
            return ReturnNotFoundError(nameof(id), id);

        // A credential with no registered push token cannot be targeted, so the request stops here
        // before the hub is used.
        if (string.IsNullOrEmpty(mobileCred.PushToken))
            return await ReturnValidationError(id, new ValidationResult("No push token registered for this credential"));

        if (_obsidianSignalRClientV2 == null || !_obsidianSignalRClientV2.Connected)
            return await ReturnValidationError(id, new ValidationResult("This deployment is not linked to the Dealer Portal"));

        // Invokes the hub method HCKeyPushNotification with an anonymous payload. EventTime uses
        // the round-trip "o" format in UTC. The action returns an empty 200 once the send
        // completes.
        await _obsidianSignalRClientV2.Connection.SendAsync("HCKeyPushNotification", new
        {
            Message = "Test push notification",
            mobileCred.PushToken,
            Title = "Test Notification",
            EventTime = DateTime.UtcNow.ToString("o")
        });

        return Ok();

    }

    [HttpPut("api/Users/{userId}/MobileCredential/{id}")]
    public async Task<IActionResult> UpdateMobileCredential([FromRoute] int userId, [FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var user = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .SelectMany(a => a.Users)
            .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
            .Select(a => a.User)
            .FilterSoftDeleted()
            .Where(a => a.Id == userId)
            .FirstOrDefaultAsync();

        if (user == null)
            return ReturnNotFoundError(nameof(userId), userId);

        // Update accepts no e-mail from the request, so the user must already have a stored
        // address.
        if (string.IsNullOrEmpty(user.Email))
            return await ReturnValidationError(request, new ValidationResult("User requires email set to enroll mobile credential"));

        // The card must belong to the route user. The credential row is matched by card id and
        // mobile credential type. Either lookup can be null when nothing matches, and both are
        // passed to the helper as they are.
        var cred = await db.Cards
            .Where(x => x.Id == id && x.UserId == userId)
            .FirstOrDefaultAsync();

        var mobileCred = await db.MobileCredentials
            .Where(x => x.CardId == id && (x.Card.CredentialType == CredentialType.MobileCredential || x.Card.CredentialType == CredentialType.WLMobileCredential))
            .FirstOrDefaultAsync();

        var card = await _mobileCredentialHelper.UpdateMobileCredential(
            db, session, Request, user, cred, mobileCred, request
        );

        return Ok(card);
    }
}
