/*
 * Exposes HTTP endpoints that forward card, site, reader-configuration, credit and language
 * requests to an STid server on behalf of the signed-in admin's customer. Each endpoint first
 * loads the customer named by the admin session. It stops with a not-found error if that customer
 * is missing or has no STid access token; otherwise it hands the stored token to the server call,
 * so clients never supply it. Endpoints that edit, send, revoke or delete existing virtual cards
 * first build a query of the users the admin may manage. They refuse any card held locally by a
 * user outside that set. AddStidVirtualCredential issues a credential in a fixed order: find and
 * validate the user, build the card detail, register it (retrying once on one private-id error),
 * save a Card row, send the card, then start per-tenant timers.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.STID.Server;
using ProtectorNet.STID.Server.DTO;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.UsersService;

namespace ProtectorNet.WebAPI.Controllers.StidCredentialService
{
    /// <summary>
    /// Requests are accepted when authenticated by either the cookie scheme or the API-key scheme.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class StidCredentialService : SydeRo
    {
        /// <summary>
        /// Performs every provider call; each call is given the customer's STid access token rather
        /// than a tenant id.
        /// </summary>
        private readonly IStidServer _stidServer;
        /// <summary>
        /// Used only by AddStidVirtualCredential, after the card is saved and sent, to start the
        /// per-tenant timers for orange and visitor credentials.
        /// </summary>
        private readonly IStidTimerServer _stidTimerServer;

        /// <summary>
        /// The shared tenancy, linking, activity and privilege services go to the base class; only
        /// the two STid services are kept here.
        /// </summary>
        public StidCredentialService(IStidTimerServer stidTimerServer,
            IStidServer stidServer,
            IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) :
            base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _stidServer = stidServer;
            _stidTimerServer = stidTimerServer;
        }

        /// <summary>
        /// The three permission flags on each endpoint are combined with bitwise OR into one value
        /// for the attribute.
        /// </summary>
        [HttpGet("/api/stid/cards/{siteId}")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<GenericPagedResponse<VirtualCardResponse>>> GetStidVirtualCards(
            [FromRoute] long siteId,
            [FromQuery] GenericPagedPartitionRequest<VirtualCardResponse> request = null,
            CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The customer is taken from the admin session, never from the request, so an admin
            // can only reach their own customer's token.
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            // Without a stored token no provider call can be made, so the endpoint returns not
            // found instead of calling the server.
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            var accessToken = customer.StidAccessToken;
            // The whole card list for the site is fetched from the provider before any paging is
            // applied.
            var result = await _stidServer.GetVirtualCardList(accessToken, siteId);
            // Paging and filtering run over the in-memory list through AsQueryable, with FirstName
            // ascending given as the default order.
            var resp = await DefaultPagedResponse(result.AsQueryable(), request, ct, new OrderByDefinition
                (
                    OrderByDirection.ASCENDING,
                    nameof(VirtualCardResponse.FirstName)
                )
            );
            return Ok(resp);
        }

        [HttpGet("/api/stid/card/{id}/{siteId}")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<GenericFindResponse<VirtualCardResponse>>> GetStidVirtualCard(
            [FromRoute] long id, [FromRoute] long siteId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            var accessToken = customer.StidAccessToken;

            // Both ids go to the provider unchanged; no local Card row is consulted, so any card
            // of the site can be read.
            var result = await _stidServer.GetVirtualCard(accessToken, id, siteId);

            return Ok(new GenericFindResponse<VirtualCardResponse>(result));
        }

        [HttpGet("/api/stid/sites")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<GenericPagedResponse<STIDSiteResponse>>> GetStidSites(
            [FromQuery] GenericPagedPartitionRequest<STIDSiteResponse> request = null,
            CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            var accessToken = customer.StidAccessToken;
            // The full site list is fetched and then paged in memory, with SiteName ascending as
            // the default order.
            var result = await _stidServer.GetStidSiteList(accessToken);
            var resp = await DefaultPagedResponse(result.AsQueryable(), request, ct, new OrderByDefinition
                (
                    OrderByDirection.ASCENDING,
                    nameof(STIDSiteResponse.SiteName)
                )
            );
            return Ok(resp);
        }

        [HttpGet("/api/stid/readerConfigs/{siteId}")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<GenericPagedResponse<ReaderConfigurationResponse>>> GetReaderConfigs(
            [FromRoute] long siteId,
            [FromQuery] GenericPagedPartitionRequest<ReaderConfigurationResponse> request = null,
            CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            var accessToken = customer.StidAccessToken;
            // The configuration list of one site is fetched and then paged in memory, with
            // ConfigurationName ascending as the default order.
            var result = await _stidServer.GetReaderConfigurationList(accessToken, siteId);
            var resp = await DefaultPagedResponse(result.AsQueryable(), request, ct, new OrderByDefinition
                (
                    OrderByDirection.ASCENDING,
                    nameof(ReaderConfigurationResponse.ConfigurationName)
                )
            );
            return Ok(resp);
        }

        [HttpGet("/api/stid/availableCredits")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<GenericFindResponse<StidCreditsResponse>>> GetAvailableStidCredits()
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            var accessToken = customer.StidAccessToken;

            // The provider's credit result is returned inside a find response without any change.
            var result = await _stidServer.GetAvailableCredits(accessToken);

            return Ok(new GenericFindResponse<StidCreditsResponse>(result));
        }

        [HttpGet("/api/stid/getLanguage")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<GenericFindResponse<StidGetLanguage>>> GetStidLanguage()
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            var accessToken = customer.StidAccessToken;

            // Returns the language setting as the provider reports it for this customer's token.
            var result = await _stidServer.GetLanguage(accessToken);

            return Ok(new GenericFindResponse<StidGetLanguage>(result));
        }

        [HttpPut("/api/stid/setLanguage/{lang}")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<STIDResponseMessage>> SetStidLanguage([FromRoute] string lang)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            var accessToken = customer.StidAccessToken;

            // The route value is forwarded unchanged and the provider's message is returned as is.
            var result = await _stidServer.SetLanguage(accessToken, lang);

            return Ok(result);
        }

        [HttpPut("/api/stid/editCard")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<STIDResponseMessage>> EditStidVirtualCard([FromBody] VirtualCardDetail body)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            // Builds, without running it, a query of the users in the customer's undeleted
            // partitions that the admin may manage under MGT_USER; it becomes a subquery in the
            // check below.
            var permittedUsers = db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session,
                    e => e.PartitionId, e => e.UserId, Permissions.MGT_USER, null)
                .Select(a => a.User);
            // Refuses the edit only when a local Card row for this site and virtual card id
            // belongs to a user outside the permitted set; cards with no local row or no user go
            // on to the provider.
            if (await db.Cards.AnyAsync(e => e.CustomerId == session.CustomerId && e.StidSiteId == body.SiteId
                    && e.StidCardId == body.VirtualCardId && e.User != null && !permittedUsers.Any(u => u.Id == e.User.Id)))
                return ReturnNotFoundError(nameof(body.VirtualCardId), body.VirtualCardId);
            // Overwrites any token sent in the body, so the client's value never reaches the
            // provider.
            body.AccessToken = customer.StidAccessToken;
            var result = await _stidServer.EditVirtualCard(body);

            return Ok(result);
        }

        [HttpPost("/api/stid/addCard")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<STIDResponseMessage>> AddStidVirtualCard([FromBody] VirtualCardDetail body)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            // The body is forwarded with only the token replaced; no local Card row is created and
            // no permission filter is applied here.
            body.AccessToken = customer.StidAccessToken;
            var result = await _stidServer.AddVirtualCard(body);

            return Ok(result);
        }

        [HttpPost("/api/stid/addCard/{userId}")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<STIDResponseMessage>> AddStidVirtualCredential([FromRoute] int userId,
            [FromBody] AddStidCredentialRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            // Finds the target user through partitions where the admin holds MGT_USER, loading the
            // user's partitions with it.
            var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .Include(a => a.User)
                .ThenInclude(a => a.Partitions)
                .FilterActorByPermission(session,
                    e => e.PartitionId, e => e.UserId, Permissions.MGT_USER, null)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .Where(a => a.Id == userId)
                .FirstOrDefaultAsync();
            // A user who is missing, soft-deleted or not reachable through a permitted partition
            // all give the same UserNotFound error on UserId.
            if (user == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.UserNotFound, new[]
                    {
                        nameof(request.UserId)
                    }
                ));
            // The email is part of the card detail sent to the provider, so a user without one is
            // rejected before anything is created.
            if (user.Email == null || user.Email.Length == 0)
                return ReturnNotFoundError(nameof(user.Email), user.Email);
            var isOrange = false;
            // A request with neither a card number nor a configuration id becomes an orange
            // credential, which sends no private id and no configuration.
            if (request.CardNumber == null && request.ConfigurationId == null)
            {
                isOrange = true;
            }

            var isVisitor = false;
            // Only the presence of VisitorTimeZone matters; the value sent to the provider is
            // always "Etc/UTC".
            if (request.VisitorTimeZone != null)
            {
                isVisitor = true;
                // Visitor passes need both dates because they become the card's start and end
                // times.
                if (user.StartedOn == null || user.ExpiresOn == null)
                    return await ReturnValidationError(request, new ValidationResult(
                        "Please Input valid StartedOn and Expired On Values for the User"));
            }

            // This starting value is only replaced for non-orange requests; orange cards are
            // stored with number 1 instead.
            long cardNumber = 123;
            var cardNumberString = "";
            if (isOrange == false)
            {
                // Values above uint.MaxValue (4294967295) are rejected because the number is later
                // cast to uint; "12345" parses to 12345 and is sent as uppercase hex "3039".
                if (!long.TryParse(request.CardNumber, out cardNumber) || cardNumber > uint.MaxValue)
                    return await ReturnValidationError(request, new ValidationResult(
                        "Please Input a valid Card Number", new[] { nameof(request.CardNumber) }));
                cardNumberString = cardNumber.ToString("X");
            }

            // For a visitor pass Transferable is forced to "no" and the end time is the expiry
            // plus 15 minutes, so 23:50 is sent as 00:05 of the next day, both in day-month-year
            // hour:minute form.
            var body = new VirtualCardDetail
            {
                FirstName = user.FirstName,
                LastName = user.LastName,
                PrivateorStidId = isOrange == false ? cardNumberString : null,
                PhoneNumber = "",
                ConfigurationId = isOrange ? null : request.ConfigurationId,
                SiteId = request.StidSiteId,
                Email = user.Email,
                Transferable = isVisitor ? "no" : request.Transferable,
                SecurityCode = request.SecurityCode != null ? (long)request.SecurityCode : null,
                StartDateTime = isVisitor ? user.StartedOn.Value.ToString("dd-MM-yyyy HH:mm") : null,
                EndDateTime = isVisitor ? user.ExpiresOn.Value.AddMinutes(15).ToString("dd-MM-yyyy HH:mm") : null,
                VisitorTimeZone = isVisitor ? "Etc/UTC" : null
            };
            // Every path below either assigns this from a successful add or returns early, so its
            // default is never used after the try block.
            var result = new STIDResponseMessage();
            body.AccessToken = customer.StidAccessToken;
            try
            {
                result = await _stidServer.AddVirtualCard(body);
            }
            catch (Exception ex)
            {
                // Only an exception whose message equals this text exactly triggers a retry with a
                // reshaped private id; any other exception returns its message as a validation
                // error.
                if (ex.Message == "Response status code does not indicate success: 73 (Site card private id invalid - It should be e.g. XXX-YYYYY).")
                {
                    // Example: "1234567" is resent as "000-12345" and the stored number becomes
                    // 12345, while "42" is resent as "000-00042" and the stored number stays 42.
                    if (request.CardNumber.Length >= 5)
                    {
                        body.PrivateorStidId = "000-" + request.CardNumber.Substring(0, 5);
                        cardNumber = long.Parse(request.CardNumber.Substring(0, 5));
                    }
                    else
                        body.PrivateorStidId = "000-" + request.CardNumber.PadLeft(5, '0');

                    // The retry is made once; if it also throws, its message is returned as a
                    // validation error and nothing is saved.
                    try
                    {
                        result = await _stidServer.AddVirtualCard(body);
                    }
                    catch (Exception ex2)
                    {
                        return await ReturnValidationError(request, new ValidationResult(ex2.Message));
                    }
                }
                else
                    return await ReturnValidationError(request, new ValidationResult(ex.Message));
            }

            // GetInt32 excludes its upper bound, so the value falls between 1 and 999999998 and
            // comes from the cryptographic generator.
            var PinNumber = RandomNumberGenerator.GetInt32(1, 999999999);
            // Orange credentials are stored with number 1; others get the parsed number, or the
            // five-digit number set by the retry, cast to uint.
            var card = new Card(session.CustomerId, 1, isOrange == false ? (uint)cardNumber : 1, PinNumber,
                CredentialType.Prox);
            card.User = user;
            card.Name = request.Name;
            card.CardType = CardType.Stid;
            card.StidSiteId = request.StidSiteId;
            card.StidCardId = result.VirtualCardId;
            // Replaces the Prox type passed to the constructor, so the saved row and the response
            // both carry Stid.
            card.CredentialType = CredentialType.Stid;
            // Visitor takes precedence over orange, and anything that is neither is stored as
            // Normal.
            card.StidType = isVisitor ? StidTypeEnum.Visitor : isOrange ? StidTypeEnum.Orange : StidTypeEnum.Normal;
            // Only orange credentials start disabled.
            card.Disabled = isOrange ? true : false;
            db.Cards.Add(card);
            // Saved before sending, so the row and its generated Id exist even if SendVirtualCard
            // throws.
            await db.SaveChangesAsync();
            var Ids=new List<long>();
            Ids.Add((long)result.VirtualCardId);
            // Sends just the new card, using the id from the add response and the site stored on
            // the row; the send result is not used.
            await _stidServer.SendVirtualCard(new VirtualCardAccess()
            {
                AccessToken = customer.StidAccessToken,
                Ids = Ids.ToArray(),
                SiteId = (long)card.StidSiteId
            });
            // Timers are set per tenant, not per card, and only after the send returns.
            if (isOrange == true)
                _stidTimerServer.SetOrangeTimer(session.TenantId);
            if (isVisitor == true)
                _stidTimerServer.SetVisitorTimer(session.TenantId);
            // Built from the saved entity, so Id is the value assigned by SaveChangesAsync.
            return Ok(new AddCredentialResponse
            {
                UserId = user.Id,
                Credential = new CredentialInfo
                {
                    Name = card.Name,
                    Id = card.Id,
                    CardNumber = card.UnsignedCardNumber,
                    SiteCode = card.SiteCode,
                    PinNumber = card.PinNumber,
                    Type = card.CredentialType
                }
            });
        }

        [HttpPost("/api/stid/sendCard")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<STIDResponse>> SendStidVirtualCard([FromBody] VirtualCardAccess body)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            // The same set of manageable users as in EditStidVirtualCard, built as a subquery.
            var permittedUsers = db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session,
                    e => e.PartitionId, e => e.UserId, Permissions.MGT_USER, null)
                .Select(a => a.User);
            // When Ids is null the check is skipped and the body is forwarded as is; otherwise one
            // id held locally by an unmanageable user rejects the whole request, and the error
            // lists every id.
            if (body.Ids != null && await db.Cards.AnyAsync(e => e.CustomerId == session.CustomerId && e.StidSiteId == body.SiteId
                    && body.Ids.Contains(e.StidCardId.Value) && e.User != null && !permittedUsers.Any(u => u.Id == e.User.Id)))
                return ReturnNotFoundError(nameof(body.Ids), string.Join(",", body.Ids));
            // Overwrites any token sent in the body before it is passed on.
            body.AccessToken = customer.StidAccessToken;

            var result = await _stidServer.SendVirtualCard(body);

            return Ok(result);
        }

        [HttpPost("/api/stid/revokeCard")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<STIDResponse>> RevokeStidVirtualCard(
            [FromBody] VirtualCardAccess body)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);

            // Rejected early because the revocation loop below reads Ids[0].
            if (body.Ids == null || body.Ids.Length == 0)
                return await ReturnValidationError(body, new ValidationResult(
                    "Please Input at least one card id", new[] { nameof(body.Ids) }));
            var permittedUsers = db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session,
                    e => e.PartitionId, e => e.UserId, Permissions.MGT_USER, null)
                .Select(a => a.User);
            // One id held locally by a user outside the permitted set rejects the whole request
            // before any card is revoked.
            if (await db.Cards.AnyAsync(e => e.CustomerId == session.CustomerId && e.StidSiteId == body.SiteId
                    && body.Ids.Contains(e.StidCardId.Value) && e.User != null && !permittedUsers.Any(u => u.Id == e.User.Id)))
                return ReturnNotFoundError(nameof(body.Ids), string.Join(",", body.Ids));
            // Ids are revoked one at a time in order and only the last result is returned; [5,6,7]
            // makes three calls and returns the result for 7, and an exception from a later call
            // leaves earlier revocations in place.
            var result = await _stidServer.RevokeVirtualCard(customer.StidAccessToken, body.SiteId, body.Ids[0]);
            for (var i = 1; i < body.Ids.Length; i++)
                result = await _stidServer.RevokeVirtualCard(customer.StidAccessToken, body.SiteId, body.Ids[i]);

            return Ok(result);
        }

        [HttpDelete("/api/stid/deleteCard")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<STIDResponse>> DeleteStidVirtualCard(
            [FromBody] VirtualCardAccess body)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            var permittedUsers = db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session,
                    e => e.PartitionId, e => e.UserId, Permissions.MGT_USER, null)
                .Select(a => a.User);
            // Only the first id is checked against the permitted users.
            if (await db.Cards.AnyAsync(e => e.CustomerId == session.CustomerId && e.StidSiteId == body.SiteId
                    && e.StidCardId == body.Ids[0] && e.User != null && !permittedUsers.Any(u => u.Id == e.User.Id)))
                return ReturnNotFoundError(nameof(body.Ids), body.Ids[0]);

            // Only the first id is deleted at the provider; any further entries in Ids are
            // ignored.
            var result = await _stidServer.DeleteVirtualCard(customer.StidAccessToken, body.SiteId, body.Ids[0]);

            return Ok(result);
        }

        [HttpDelete("/api/stid/deleteCard/{id}")]
        [RequiresAccessToAnyPartition(Permissions.MGT_CREDENTIAL | Permissions.MGT_USER_GROUP |
                                      Permissions.MGT_USER)]
        public async Task<ActionResult<STIDResponse>> DeleteStidVirtualCardById(
            [FromRoute] int id)
        {
            // The route id is the local Card row Id, not an STid virtual card id.
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
            if (customer.StidAccessToken == null)
                return ReturnNotFoundError(nameof(customer.StidAccessToken), customer.StidAccessToken);
            var permittedUsers = db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session,
                    e => e.PartitionId, e => e.UserId, Permissions.MGT_USER, null)
                .Select(a => a.User);
            // A card is found only if its user is in the permitted set, which is bound to the
            // session's customer.
            var card = await db.Cards
                .Where(e => e.Id == id && permittedUsers.Any(u => u.Id == e.User.Id))
                .FirstOrDefaultAsync();
            // A missing card, or one without both STid site and card ids, gives not found instead
            // of a provider call.
            if (card == null || card.StidSiteId == null || card.StidCardId == null)
                return ReturnNotFoundError(nameof(id), id);
            // Deletion happens at the provider only, using the ids stored on the row; the local
            // Card row is not changed here.
            var result = await _stidServer.DeleteVirtualCard(customer.StidAccessToken,
                (long)card.StidSiteId, (long)card.StidCardId);

            return Ok(result);
        }
    }
}
