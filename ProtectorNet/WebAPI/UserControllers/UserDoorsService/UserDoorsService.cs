/*
 * Serves the mobile app's per-user endpoints: the visitor pass flag, the current user's profile,
 * partitions, visits for a given user id, and a credential looked up by check-in key. Most
 * endpoints open a tenant database with GetDb and resolve the caller's card through GetUserCard
 * before reading anything else. The constructor passes tenant configuration, the database locator,
 * the linking manager and the admin activity factory to the base class and keeps the other
 * services in readonly fields shared across the partial class.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.VisitManagement;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TypedResults = Microsoft.AspNetCore.Http.TypedResults;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService
{
    [Route("[controller]")]
    [Authorize(AuthenticationSchemes = "user-access")]
    public partial class UserDoorsService : UserServiceBase
    {
        private readonly IWebServerLink _webLink;
        private readonly INotificationProcessor _notificationProcessor;
        private readonly IVisitManager _visitMgr;
        private readonly IKabaEventServer _kabaEventServer;
        private readonly IPanelDataManager _panelDataManager;
        private readonly IMobileCredentialHelper _mobileCredentialHelper;
        private readonly IEngageLink _engageLink;

        public UserDoorsService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, IVisitManager visitManager, ILinkingManager linkingManager, IWebServerLink webServerLink,
            IAdminActivityFactory adminActivityFactory, INotificationProcessor notificationProcessor, IPanelDataManager panelDataManager, IMobileCredentialHelper mobileCredentialHelper,
            IKabaEventServer kabaEventServer, IEngageLink engageLink) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory)
        {
            _webLink = webServerLink;
            _notificationProcessor = notificationProcessor;
            _visitMgr = visitManager;
            _kabaEventServer = kabaEventServer;
            _panelDataManager = panelDataManager;
            _mobileCredentialHelper = mobileCredentialHelper;
            _engageLink = engageLink;
        }

        [HttpGet("/api/Mobile/VisitorPassPerm")]
        public async Task<ActionResult> HasVisitorPass()
        {
            using var db = await GetDb();
            try
            {
                var card = await GetUserCard(db);

                if (card == null)
                    return this.Unauthorized();

                // The flag comes back as the text "true" or "false" in a 200 body, not as a JSON
                // boolean.
                return card.MobileCredential.HasVisitorAccessLink ? Ok("true") : Ok("false");
            }
            finally 
            { }
        }


        [HttpGet("/api/Mobile/CurrentUser")]
        public async Task<ActionResult<UserCardResponse>> GetCurrentUser()
        {
            using var db = await GetDb();
            try
            {
                var card = await GetUserCard(db);

                // Unlike the other card-based endpoints, a missing card gives 404 with a message
                // here instead of 401.
                if (card == null)
                    return NotFound("User Not Found");

                // CallSubscribed is true as soon as any number on a non-deleted forward list in a
                // non-deleted partition belongs to this user.
                bool isSubscribed = await db.ForwardLists.FilterSoftDeleted().Where(e => e.Partition.DeletedOn == null)
                    .SelectMany(e => e.Numbers).Where(e => e.UserId == card.User.Id).AnyAsync();

                // A null VisitorPassMaxDuration becomes 0, and a fractional value is truncated, so
                // 2.9 gives 2. PushSubscribed is true whenever any push token is stored. UserId
                // reads .Value, so the card must have a user id.
                var userCard = new UserCardResponse
                {
                    Name = card.User.DisplayName,
                    AccessTokenId = card.MobileCredential.AccessTokenId,
                    RefreshTokenId = card.MobileCredential.RefreshTokenId,
                    Email = card.User.Email,
                    UserId = card.UserId.Value,
                    VisitorPassAllowed = card.MobileCredential.HasVisitorAccessLink,
                    VisitorPassMaxDuration = (int)(card.MobileCredential.VisitorPassMaxDuration ?? 0f),
                    SiteCode = card.SiteCode.ToString(),
                    CardNumber = card.CardNumber.ToString(),
                    CredentialPayload = card.MobileCredential.WaveBLECredentialPayLoad,
                    DeviceId = card.MobileCredential.WaveBLEDeviceId,
                    PushSubscribed = card.MobileCredential.PushToken != null ? true : false,
                    CallSubscribed = isSubscribed,
                    AllowBackgroundBLE = card.User.AllowBackgroundBLE,
                };

                return new OkObjectResult(userCard);
            }
            finally
            {}
        }



        [HttpGet("/api/Mobile/Partitions")]
        public async Task<ActionResult<List<PartitionTemplate>>> QueryPartitions()
        {
            using var db = await GetDb();

            var card = await GetUserCard(db);

            if (card == null)
                return this.Unauthorized();

            // Walks from card to user to the user's partition rows, including each Partition so
            // its name can be read below. A soft-deleted card or user gives an empty list.
            var partitions = await 
                db.Cards.FilterSoftDeleted().Where(e => e.Id == card.Id).Select(e => e.User).FilterSoftDeleted().SelectMany(e => e.Partitions).Include(e => e.Partition).ToListAsync();

            if (partitions == null || partitions.Count() < 0)
                return ReturnNotFoundError("Not Found", partitions);

            var partitionTemplates = new List<PartitionTemplate>();
            // The linear scan keeps the first-seen order, so rows with PartitionId 4, 4, 7 yield
            // two templates, 4 then 7.
            foreach (var partition in partitions)
            {
                // To resolve duplication issue, as there is no unique constraint on the table
                var partitionTemp = partitionTemplates.Where(a => a.Id == partition.PartitionId);
                if (partitionTemp.Any())
                    continue;
                partitionTemplates.Add(new PartitionTemplate(partition.Partition.Name, partition.PartitionId));
            }

            return new OkObjectResult(partitionTemplates);
        }

        [HttpGet("/api/Mobile/Visit/{userId}")]
        public async Task<IActionResult> QueryVisits([FromRoute] int userId)
        {
            var session = await GetAdminSession();

            var db = await GetDb();
            // Visits are loaded for the userId in the route, not for the caller's card.
            var visits = await _visitMgr.GetVisitsByUserId(db, userId);

            // Only mobile-credential visits are kept. UtcStartTime and UtcEndTime are converted
            // into the visit's own TimeZone id, and FindSystemTimeZoneById throws for an id the
            // server does not know, which fails the whole request.
            return Ok(visits.Where(e => e.CredentialType == CredentialType.MobileCredential).Select(v =>
                new VisitByUser(
                    v.Name, v.Id, v.Description, v.Date, v.StartTime, v.EndTime,
                    TimeZoneInfo.ConvertTimeFromUtc(v.UtcStartTime,
                        TimeZoneInfo.FindSystemTimeZoneById(v.TimeZone)),
                    TimeZoneInfo.ConvertTimeFromUtc(v.UtcEndTime,
                        TimeZoneInfo.FindSystemTimeZoneById(v.TimeZone)),
                    v.TimeZone, v.DayOfWeek, v.Status, v.CredentialType,
                    v.PartitionId, v.Attendees.ToList(), userId)));
        }
        [HttpGet("/api/Mobile/Credential/{checkInkey}")]
        public async Task<Results<ProblemHttpResult, JsonHttpResult<MobileCredential>>> QueryCredential([FromRoute] string checkInkey)
        {
            var session = await GetAdminSession();
            // An empty key returns a 400 problem whose extensions carry a Message entry and no
            // detail or title.
            if (string.IsNullOrEmpty(checkInkey))
            {
                return TypedResults.Problem(statusCode: StatusCodes.Status400BadRequest, detail: null, title: null, type: null,
                    extensions: new Dictionary<string, object?>()
                    {
                        ["Message"] = "Check-in key is null or empty"
                    });
            }
            var credential = await _visitMgr.GetMobileCredentialByCheckInKey(checkInkey);
            // The card's User and MobileCredential references are cleared before serializing, so
            // the returned JSON for the card carries neither.
            if (credential?.Card != null)
            {
                credential.Card.User = null;
                credential.Card.MobileCredential = null;
            }

            // A null credential gives a 404 problem in the same shape as the 400. Otherwise the
            // credential is returned as JSON.
            return credential == null ? TypedResults.Problem(statusCode: StatusCodes.Status404NotFound, detail: null, title: null, type: null,
                extensions: new Dictionary<string, object?>()
                {
                    ["Message"] = "Credential is not found"
                }) : TypedResults.Json(credential);
        }
    }
}
