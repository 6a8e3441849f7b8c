/*
 * Exposes HTTP endpoints over a per-tenant STid server: three read endpoints pass the caller's
 * tenant id and a forceRefresh flag straight through and wrap the result, one asks the database
 * for an unused card number within a set of partitions, and one issues a credential. Issuing runs
 * in a fixed order: find the user, validate the request, build a VirtualCardDetail, register it
 * with the provider (retrying once on a duplicate number), save a Card row, ask the provider to
 * send it, then start timers. Every endpoint takes the tenant and customer from the admin session,
 * never from the request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using ProtectorNet.STID.Server;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.STID.Server.DTO;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.UsersService;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.StidCredentialService
{
    /// <summary>
    /// Any of the three listed authentication schemes is accepted.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class StidCredentialService : SydeRo
    {
        /// <summary>
        /// Only used after a credential is saved, to start the per-tenant timers for public and
        /// visitor credentials.
        /// </summary>
        private readonly IStidTimerServer _stidTimerServer;

        /// <summary>
        /// Every provider call goes through this object and is keyed by the session's tenant id.
        /// </summary>
        private readonly TenantSTidServer _tenantStid;
        /// <summary>
        /// Used only for the unused-card-number query.
        /// </summary>
        private readonly IDatabaseOperations _dbOperations;

        /// <summary>
        /// The base class receives the shared tenancy, linking, activity and privilege services;
        /// only the last three dependencies are kept here.
        /// </summary>
        public StidCredentialService(IStidTimerServer stidTimerServer,
            IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache,
            TenantSTidServer tenantStid, IDatabaseOperations dbOperations) : base(multiTenantConfigurationManager,
            dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _stidTimerServer = stidTimerServer;
            _tenantStid = tenantStid;
            _dbOperations = dbOperations;
        }

        [HttpGet("/api/stid/sites")]
        [RequiresAccessToAnyPartition(Permissions.Manage_STidCredentials)]
        public async Task<ActionResult<GenericListResponse<STIDSiteResponse>>> GetStidSites( [FromQuery] bool forceRefresh = false)
        {
            var session = await GetAdminSession();

            // forceRefresh is passed on unchanged; its effect lies inside GetSites.
            var sites = await _tenantStid.GetSites(session.TenantId, forceRefresh);

            return Ok(new GenericListResponse<STIDSiteResponse>(sites));
        }

        [HttpGet("api/stid/getRandomCardNumber/{userId}")]
        [RequiresAccessToAnyPartition(Permissions.Manage_STidCredentials)]
        public async Task<IActionResult> GetRandomCardNumber([FromRoute] int? userId)
        {
            // The context is disposed when the method returns, after the raw connection taken from
            // it below has been used.
            using var db = await GetDb();
            var session = await GetAdminSession();
            IEnumerable<int> parts;
            // With a user, the search covers that user's partitions; without one, it covers every
            // partition where the admin holds ViewCredentials.
            if (userId != null)
            {
                // Walks customer partitions to their user links, filters them by
                // FilterActorByPermission with SecurityAdmin, then projects to the user; the
                // Include of User.Partitions loads all of that user's partitions, not just the
                // permitted one.
                var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                    .SelectMany(a => a.Users).Include(a => a.User)
                    .ThenInclude(a => a.Partitions).FilterActorByPermission(session, e => e.PartitionId,
                        e => e.UserId, Permissions.View_Users)
                    .Select(a => a.User).FilterSoftDeleted().Where(a => a.Id == userId).FirstOrDefaultAsync();
                // A user who is missing, soft-deleted or not reachable through a permitted
                // partition all give the same UserNotFound error on the UserId field.
                if (user == null)
                    return await ReturnValidationError(userId,
                        new ValidationResult(Validation.UserNotFound, new[] { "UserId" })); 
                parts = user.Partitions.Select(e => e.PartitionId).ToList();
            }
            else
                parts = await session.GetPartitionsWithPermission(Permissions.Manage_STidCredentials);
            // Runs on the same database connection as the EF context; the numeric arguments are
            // passed exactly as written.
            var cardNumber = await _dbOperations.QueryUnusedCard(db.Database.GetDbConnection(),
                parts.ToList(), 1, 1, 99999);
            return Ok(cardNumber);
        }

        [HttpGet("/api/stid/readerConfigs/{siteId}")]
        [RequiresAccessToAnyPartition(Permissions.Manage_STidCredentials)]
        public async Task<ActionResult<GenericListResponse<ReaderConfigurationResponse>>> GetReaderConfigs([FromRoute] long siteId,
            [FromQuery] bool forceRefresh = false)
        {
            var session = await GetAdminSession();

            var configs = await _tenantStid.GetReaderConfigs(session.TenantId, siteId, forceRefresh);

            return Ok(new GenericListResponse<ReaderConfigurationResponse>(configs));
        }

        [HttpGet("/api/stid/availableCredits")]
        [RequiresAccessToAnyPartition(Permissions.Manage_STidCredentials)]
        public async Task<ActionResult<GenericFindResponse<StidCreditsResponse>>> GetAvailableStidCredits( [FromQuery] bool forceRefresh = false)
        {
            var session = await GetAdminSession();

            var credits = await _tenantStid.GetAvailableCredits(session.TenantId, forceRefresh);

            // The credits value is wrapped in an anonymous object, so the JSON body carries it
            // under a "credits" property.
            return Ok(new GenericFindResponse<object>(new {credits}));
        }

        [HttpPost("/api/stid/addCard/{userId}")]
        [RequiresAccessToAnyPartition(Permissions.Manage_STidCredentials)]
        public async Task<ActionResult<STIDResponseMessage>> AddStidVirtualCredential( [FromRoute] int userId,
            [FromBody] AddStidCredentialRequest request)
        {
            // Not a using declaration; the finally block disposes the context on every return path
            // and on exceptions.
            var db = await GetDb();
            try
            {
                var session = await GetAdminSession();
                // Same lookup as in GetRandomCardNumber, so an admin needs SecurityAdmin in one of
                // the user's partitions.
                var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                    .SelectMany(a => a.Users).Include(a => a.User)
                    .ThenInclude(a => a.Partitions).FilterActorByPermission(session, e => e.PartitionId,
                        e => e.UserId, Permissions.View_Users)
                    .Select(a => a.User).FilterSoftDeleted().Where(a => a.Id == userId).FirstOrDefaultAsync();
                if (user == null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.UserNotFound, new [] { "UserId" })); 
                // Duplicate check only runs when a number is given: it looks for an undeleted card
                // of this customer, held by an undeleted user sharing any partition with the
                // target user, with that number and either SiteCode 1 or an existing STid link.
                if (long.TryParse(request.CardNumber, out var requestedNumber))
                {
                    var partitions = user.Partitions.Select(e => e.PartitionId).ToList();
                    
                    var card = await db.Users.FilterSoftDeleted().SelectMany(e => e.Partitions)
                        .Where(e => partitions.Contains(e.PartitionId))
                        .Select(e => e.User).SelectMany(e => e.Cards).Include(e => e.User).Where(a =>
                            a.CardNumber == requestedNumber
                            && (a.SiteCode == 1 || a.StidCardId != null)
                            && a.CustomerId == session.CustomerId && a.DeletedOn == null)
                        .FirstOrDefaultAsync();
                    if (card != null)
                        return await ReturnValidationError(request,
                            new ValidationResult("A STid credential with this cardnumber already exists in this partition"));
                }
                // The provider request carries the email address, so a user without one is
                // rejected before anything is created.
                if (string.IsNullOrEmpty(user.Email))
                    return await ReturnValidationError(request,
                        new ValidationResult("User does not have an email address."));

                var isPublic = false;
                // A request with neither a card number nor a configuration id becomes a public
                // credential.
                if (request.CardNumber == null && request.ConfigurationId == null)
                    isPublic = true;
                var isVisitorPass = false;
                // Only the presence of VisitorTimeZone matters; the value sent to the provider is
                // always "Etc/UTC".
                if (request.VisitorTimeZone != null)
                {
                    isVisitorPass = true;
                    if (user.StartedOn == null || user.ExpiresOn == null)
                        return await ReturnValidationError(request,
                            new ValidationResult("Please Input valid StartedOn and Expired On Values for the User"));
                }

                var cardnumber = 123L;
                var cardnumber_hex = "";
                // The provider gets the number as uppercase hex, for example "12345" becomes 12345
                // and then "3039".
                if (!isPublic)
                {
                    if (!long.TryParse(request.CardNumber, out cardnumber) || cardnumber > uint.MaxValue)
                        return await ReturnValidationError(request,
                            new ValidationResult("Please Input valid Card Number"));
                    cardnumber_hex = cardnumber.ToString("X");
                }

                // The site is checked only after the card number has been parsed.
                if (request.StidSiteId == 0)
                    return await ReturnValidationError(request,
                        new ValidationResult("Please Input valid STid Site"));

                // For a visitor pass, Transferable is forced to "no" and the end time is the
                // user's expiry plus 15 minutes, so 23:50 is sent as 00:05 of the next day, both
                // in day-month-year hour:minute form.
                var virtualCard = new VirtualCardDetail
                {
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    PrivateorStidId = isPublic ? null : cardnumber_hex,
                    PhoneNumber = "",
                    ConfigurationId = isPublic ? null : request.ConfigurationId,
                    SiteId = request.StidSiteId,
                    Email = user.Email,
                    Transferable = isVisitorPass == false ? request.Transferable : "no",
                    SecurityCode = request.SecurityCode != null ? request.SecurityCode : null,
                    StartDateTime = isVisitorPass? user.StartedOn.Value.ToString("dd-MM-yyyy HH:mm"):null,
                    EndDateTime = isVisitorPass?user.ExpiresOn.Value.AddMinutes(15).ToString("dd-MM-yyyy HH:mm"):null,
                    VisitorTimeZone = isVisitorPass == true ? "Etc/UTC" : null
                };
                var response = new STIDResponseMessage();
                try
                {
                    response = await _tenantStid.AddVirtualCard(session.TenantId, virtualCard);
                }
                catch (STidException ex)
                {
                    // On CardExists the call is retried once with a reshaped id; any other STid
                    // error returns its message as a validation error, and non-STid exceptions
                    // propagate.
                    if (ex.ErrorCode == StidErrorCode.VCardAlreadyExists)
                    {
                        // Example: "1234567" is resent as "000-12345" and the stored number
                        // becomes 12345, while "42" is resent as "00042" and the stored number
                        // stays 42.
                        if (request.CardNumber.Length >= 5)
                        {
                            virtualCard.PrivateorStidId =
                                $"000-{request.CardNumber.Substring(0, 5)}";
                            cardnumber = long.Parse(request.CardNumber.Substring(0, 5));
                        }
                        else
                            virtualCard.PrivateorStidId = request.CardNumber.PadLeft(5,'0');
                       
                        try
                        {
                            response = await _tenantStid.AddVirtualCard(session.TenantId, virtualCard);
                        }
                        catch (Exception e)
                        {
                            // Any failure of the retry, whatever its type, is turned into a
                            // validation error.
                            return await ReturnValidationError(request, new ValidationResult(e.Message));
                        }
                    }
                    else
                        return await ReturnValidationError(request, new ValidationResult(ex.Message));
                }


                // Random.Next excludes its upper bound, so the serial falls between 1 and
                // 999999998.
                var cardSerial =
                    new Random().Next(1, 999999999);
                // Public credentials are stored with card number 1 rather than the parsed value;
                // the StidType choice puts visitor ahead of public, and only public credentials
                // start disabled.
                var dbcard = new Card(session.CustomerId, 1, isPublic == false ? (uint) cardnumber : 1,
                    cardSerial, CredentialType.StidCredential)
                {
                    User = user,
                    Name = request.Name,
                    CardType = CardType.PublicId,
                    StidSiteId = request.StidSiteId,
                    StidCardId = response.VirtualCardId,
                    CredentialType = CredentialType.StidCredential,
                    StidType = isVisitorPass ? StidTypeEnum.Visitor : isPublic ? StidTypeEnum.Orange : StidTypeEnum.Blue,
                    Disabled = isPublic ? true : false
                };
                db.Cards.Add(dbcard);
                // Saved before sending, so the row and its generated Id exist even if the send
                // call below throws.
                await db.SaveChangesAsync();

                // Uses the site and virtual card id now held on the saved row, the latter taken
                // from the provider's add response.
                await _tenantStid.SendVirtualCard(session.TenantId, (long) dbcard.StidSiteId, dbcard.StidCardId.Value);

                // Timers are set per tenant, not per card, after the send succeeds.
                if (isPublic)
                    _stidTimerServer.SetOrangeTimer(session.TenantId);
                
                if(isVisitorPass)
                    _stidTimerServer.SetVisitorTimer(session.TenantId);
                
                // Built from the saved entity, so Id is the value assigned by SaveChangesAsync.
                return Ok(new AddCredentialResponse
                {
                    UserId = user.Id,
                    Credential = new CredentialInfo
                    {
                        Name = dbcard.Name,
                        Id = dbcard.Id,
                        CardNumber = dbcard.UnsignedCardNumber,
                        SiteCode = dbcard.SiteCode,
                        PinNumber = dbcard.PinNumber,
                        Type = dbcard.CredentialType
                    }
                });
            }
            finally
            {
                db.Dispose();
            }
        }
    }
}
