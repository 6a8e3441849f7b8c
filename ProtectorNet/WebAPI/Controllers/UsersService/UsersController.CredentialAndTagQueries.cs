/*
 * Serves read-only user lookups and one e-mail action for an administrator's session. Each
 * endpoint opens its own database context, reads the admin session, and narrows users through
 * their partition links and a permission filter before answering. The credentials listing projects
 * each card, masks PINs unless a second permission check passes, pages the result, then adds QR
 * payloads to that page. The tag endpoints page either a user's tags or the user-category tags not
 * yet attached. The last endpoint encodes a QR credential and mails it to the user's address.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.CommonActors.CardFormats;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public partial class UsersController : SydeRo
    {
        [RequiresAccessToAnyPartition(Permissions.View_Users)]
        [HttpGet("/api/Users/{userId}/Credentials")]
        public async Task<ActionResult<GenericFindResponse<CredentialInfo>>> FindUserCredentials(
            [FromRoute] int userId,
            [FromQuery] QueryCredentials request)
        {
            // The context is created before the try so that the finally block disposes it on every
            // exit after this point, including the early validation returns.
            var db = await GetDb();

            try
            {
                var session = await GetAdminSession();

                // The query is bound to the session's customer, and each partition link must pass
                // the ViewUsers filter. A user who does not exist and a user the admin may not
                // view both give the same UserNotFound error, so the caller cannot tell the two
                // apart.
                var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                    .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Cards)
                    .SelectMany(a => a.Users)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId,
                        Permissions.View_Users)
                    .Select(a => a.User)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == userId)
                    .FirstOrDefaultAsync();

                if (user == null)
                    return await ReturnValidationError(request,
                        new ValidationResult(Validation.UserNotFound, new[] { nameof(Db.User.Id) }));

                // This is a separate check against ViewUsersPINs. It is true if at least one of
                // this user's partition links passes the filter for that permission. The single
                // bool is captured into the projection below, so it applies to every card of the
                // user alike.
                var viewPINs = await db.Partitions.SelectMany(e => e.Users)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId,
                        Permissions.View_Users_PINs)
                    .Where(e => e.UserId == userId)
                    .AnyAsync();

                // The query is not run here. It stays a query so that DefaultPagedResponse can add
                // ordering and paging before it executes. PinNumber becomes -1 when viewPINs is
                // false, so a stored PIN of 1234 reaches an admin without the permission as -1.
                // VisitorPass and VisitorPassMaxDuration read MobileCredential only for the Mobile
                // and MobileQr types; every other type gets false and null. Enrolled is true only
                // for those mobile types whose registration key is empty.
                var cards = db.Cards.Where(a => a.UserId == user.Id)
                    .FilterSoftDeleted()
                    .Include(c => c.SupremaCredentials)
                    .ThenInclude(b => b.BiometricIntegrator)
                    .Select(b => new CredentialInfo()
                    {
                        Name = b.Name,
                        CardNumber = (uint)(b.CredentialType == CredentialType.CardAndPin && viewPINs ? 0 : b.CardNumber),
                        SiteCode = b.SiteCode,
                        PinNumber = viewPINs ? b.PinNumber : -1,
                        Type = b.CredentialType,
                        Disabled = b.Disabled,
                        VisitorPass = b.CredentialType == CredentialType.MobileCredential || b.CredentialType == CredentialType.MobileCredential ? b.MobileCredential.HasVisitorAccessLink : false,
                        VisitorPassMaxDuration = b.CredentialType == CredentialType.MobileCredential || b.CredentialType == CredentialType.MobileCredential ? b.MobileCredential.VisitorPassMaxDuration : null,
                        Id = b.Id,
                        Enrolled = (b.CredentialType == CredentialType.MobileCredential || b.CredentialType == CredentialType.MobileCredential) && string.IsNullOrEmpty(b.MobileCredential.RegistrationKey),
                        PushSubscribed = b.MobileCredential != null ? (!string.IsNullOrEmpty(b.MobileCredential.PushToken) || !string.IsNullOrEmpty(b.MobileCredential.VoipToken)) : false,
                        CardType = (int)b.CardType,
                        CardSource = b.CardSource,
                        CredentialAction = (int)b.CredentialAction,
                        KabaCredentialId = b.KabaCredentialId,
                        TorneTraCredential = b.TorneTraRegristrationToken,
                        LastAccessGranted = b.LastAccessGranted,
                        LastCardSwiped = b.LastCardSwiped,
                        SupremaCredentials = b.SupremaCredentials.ToList(),
                        PushToken = b.MobileCredential != null ? b.MobileCredential.PushToken : ""
                    });

                // The default ordering is SiteCode, then CardNumber, both ascending. The second
                // key orders cards that share a site code.
                var response = await DefaultPagedResponse(cards, request,
                   new OrderByDefinition(OrderByDirection.Ascending, nameof(CredentialInfo.SiteCode)),
                   new OrderByDefinition(OrderByDirection.Ascending, nameof(CredentialInfo.CardNumber)));

                    // This runs on the page's results after paging, so only the credentials being
                    // returned are processed.
                    await ApplyQRPayload(db, session, response.Results);

                return new OkObjectResult(response);
            }
            finally
            {
                db?.Dispose();
            }
        }


        [RequiresAccessToAnyPartition(Permissions.View_Users)]
        [HttpGet("/api/Users/Templates")]
        public async Task<ActionResult<GenericPagedResponse<UserTemplate>>> QueryUserTemplates(
            [FromQuery] QueryUserTemplates request)
        {
            // Each endpoint owns its own context and disposes it in finally; none is shared
            // between requests.
            var db = await GetDb();

            try
            {
                var session = await GetAdminSession();

                // A template is visible if it is marked Global or owned by the calling
                // administrator. Private templates of other administrators are excluded.
                var query = db.UserTemplates.FilterSoftDeleted().Where(e => e.Global || e.AdministratorId == session.AdministratorId);
                 

                // The results are ordered by Id ascending, which gives a stable order across
                // pages.
                return new OkObjectResult(await DefaultPagedResponse(query, request,
                    new OrderByDefinition(OrderByDirection.Ascending, nameof(UserTemplate.Id))));

            }
            finally
            {
                db?.Dispose();
            }
        }

        [RequiresAccessToAnyPartition(Permissions.View_Users)]
        [HttpGet("/api/Users/{userId}/Tags")]
        public async Task<IActionResult> QueryUserTags(
            [FromRoute] int userId,
            [FromQuery] GenericPagedRequest<Db.Tag> request,
            CancellationToken ct = default)
        {
            var db = await GetDb();

            try
            {
                var session = await GetAdminSession();

                // The query starts from users and walks to their partition links so the permission
                // filter can test each link, then maps back to the user. The final Where keeps
                // only the requested id, so an unknown or unpermitted id yields an empty page
                // rather than an error.
                var user = db.Users.FilterSoftDeleted().Include(a => a.Tags)
                    .SelectMany(e => e.Partitions)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId,
                        Permissions.View_Users)
                    .Select(e => e.User)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == userId);

                // The tags are flattened from the filtered user query, so the paging below still
                // runs as a single database query. The request's optional filter is applied on
                // top.
                var query = user.SelectMany(e => e.Tags)
                    .OptionalFilter(request.Filter);

                return new OkObjectResult(await DefaultPagedResponse(query, request, ct,
                    new OrderByDefinition(OrderByDirection.Ascending, nameof(Db.Tag.Name))));
            }
            finally
            {
                db?.Dispose();
            }
        }

        [HttpGet("/api/Users/{userId}/Tags/Unassigned")]
        public async Task<IActionResult> QueryUnassignedTags(
            [FromRoute] int userId,
            [FromQuery] GenericPagedRequest<Db.Tag> request,
            CancellationToken ct = default)
        {
            var db = await GetDb();

            try
            {
                var session = await GetAdminSession();

                // The user is resolved the same way as in QueryUserTags, but starting from
                // non-deleted partitions instead of users.
                var user = db.Partitions.FilterSoftDeleted()
                    .SelectMany(e => e.Users)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId,
                        Permissions.View_Users)
                    .Select(e => e.User)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == userId);


                var usertags = user.SelectMany(e => e.Tags);

                // This is a set difference: all tags in the User category minus those already on
                // the user. For example, with User tags A, B and C and the user holding B, the
                // result is A and C. If the user is not resolved, usertags is empty and every
                // User-category tag is returned.
                var query = (from t in db.Tags.Where(t => t.Category == TagCategory.User)
                             select t).Except(usertags)
                    .OptionalFilter(request.Filter);

                return new OkObjectResult(await DefaultPagedResponse(query, request, ct,
                    new OrderByDefinition(OrderByDirection.Ascending, nameof(Db.Tag.Name))));
            }
            finally
            {
                db?.Dispose();
            }
        }

        [HttpGet("/api/Users/{userId}/Credentials/{credId}")]
        public async Task<IActionResult> EmailQRCode([FromRoute] int userId, [FromRoute] int credId) 
        {
            var db = await GetDb();

            try
            {
                var session = await GetAdminSession();

                // This is the same lookup as in FindUserCredentials. Including Cards lets the
                // credential be picked in memory below without another query.
                var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                    .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Cards)
                    .SelectMany(a => a.Users)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId,
                        Permissions.View_Users)
                    .Select(a => a.User)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == userId)
                    .FirstOrDefaultAsync();

                if (user == null)
                    return await ReturnValidationError(null,
                        new ValidationResult(Validation.UserNotFound, new[] { "userId" }));

                // The address is checked before the credential, so a user without an e-mail
                // address is rejected whatever credId is given.
                if (string.IsNullOrEmpty(user.Email))
                    return await ReturnValidationError(null,
                        new ValidationResult(Validation.UserEmailSettingNotConfigured));

                // The search covers only this user's cards, so a credential id that belongs to
                // someone else comes back as CredentialNotFound.
                var card = user.Cards.Where(c => c.Id == credId).SingleOrDefault();

                if (card == null)
                    return await ReturnValidationError(null,
                        new ValidationResult(Validation.CredentialNotFound, new[] { "credId" }));

                // Only QR credentials can be mailed; every other credential type falls through to
                // RequestDenied below.
                if(card.CredentialType == CredentialType.QRCode)
                {
                    // The e-mail configuration is looked up per tenant and customer. A null result
                    // means no mail setup exists, and the request ends in a validation error
                    // without sending anything.
                    var emailconfig = await _emailConfigManager.GetEmailConfiguration(session.TenantId,session.CustomerId);

                    if (emailconfig == null)
                        return await ReturnValidationError(null,
                            new ValidationResult(Validation.UserQrCodeSendingFailed));

                    var settings = await db.GetQRSettings(session.CustomerId);

                    // The card's site code and card number are encoded with the customer's QR
                    // encoder setting into the payload string that is mailed.
                    string payload = QRCredentialEncoder.Encode(settings!.Encoder, card.SiteCode, card.CardNumber)!.Payload;

                    if(payload is null)
                        return await ReturnValidationError(null,
                            new ValidationResult(Validation.UserQrCodeSendingFailed, new[] { "credId" }));

                 // This calls the four-argument overload with the configuration, the payload, the
                 // configuration's Username and the user's address. The response is built only
                 // after the call completes.
                 await  EmailQRCode(emailconfig,payload, emailconfig.Username, user.Email);
                    

                    // On success the response is an empty EmailQrCode object.
                    return new OkObjectResult(new EmailQrCode());
                }

                return await ReturnValidationError(null,
                    new ValidationResult(Validation.RequestDenied, new[] { "credId" }));
            }
            finally
            {
                db?.Dispose();
            }
        }
    }
} 
