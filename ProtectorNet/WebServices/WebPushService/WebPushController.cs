/*
 * Exposes HTTP endpoints that query, find, update, soft-delete and add browser push subscriptions.
 * Each endpoint opens a tenant database context and reads the admin session from the base class
 * before it filters anything. Every query leaves out soft-deleted rows and is limited to the
 * caller's own records, except where a system administrator may reach other administrators' rows
 * (query by AdministratorId, update and delete). Each write clears the tenant's WebPush cache
 * keys: the admin's subscription prefix, every partition prefix, the admin list, and the
 * single-subscription entry when an id is known. The request classes at the end carry the
 * parameters, and only the add request has validation attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using CommonValidators;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.CacheTools;
using ProtectorNet.Auth;

namespace ProtectorNet.WebServices.WebPushService
{
    /// <summary>
    /// Requests are rejected while the WebPush vendor feature flag is off, and they must
    /// authenticate under one of the three listed schemes.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.WebPush)]
    public class WebPushController : SydeRo
    {
        /// <summary>
        /// Used only to stamp CreatedOn on new subscriptions.
        /// </summary>
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Removes tenant-scoped cache entries after each change, so later reads do not serve stale
        /// subscription data.
        /// </summary>
        private readonly ITenantCacheClient _tenantCacheClient;

        public WebPushController(ITimeProvider timeProvider, IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, ITenantCacheClient tenantCacheClient) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _timeProvider = timeProvider;
            _tenantCacheClient = tenantCacheClient;
        }

        /// <summary>
        /// One action serves both routes. Without an AdministratorId, the caller sees only their
        /// own subscriptions. A non-system administrator who names another administrator gets
        /// AdminNotFound rather than a permission error.
        /// </summary>
        [HttpGet("/api/PushSubscriptions")]
        [HttpGet("/api/Administrators/{AdministratorId}/PushSubscriptions")]
        public async Task<ActionResult<IPagedResultSet<AdministratorPushSubscription>>> QueryPushSubscriptions([FromQuery] QueryPushSubscriptions request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = (await GetAdminSession());
            if(RouteData.Values.TryGetValue("AdministratorId", out var routeAdministratorId) && int.TryParse(routeAdministratorId?.ToString(), out var parsedAdministratorId))
                request.AdministratorId = parsedAdministratorId;
            var subs = db.PushSubscriptions.FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // Example: non-system admin 7 asking for AdministratorId 9 gets AdminNotFound, and
            // asking for 7 gets their own rows, the same as the unscoped route.
            if(request.AdministratorId is not null)
            {
                if(session.IsSysAdmin || request.AdministratorId == session.AdministratorId)
                    subs = subs.Where(e => e.AdministratorId == request.AdministratorId.Value);
                else
                    return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound));
            }else
                subs = subs.Where(e => e.AdministratorId == session.AdministratorId);
            

            // Passes Id ascending as the default ordering for the paged result.
            var response = await DefaultPagedResponse(
                subs,
                request,
                ct, 
                new OrderByDefinition(OrderByDirection.Ascending, "Id")
            );

            return new OkObjectResult(response);
        }

        /// <summary>
        /// The id route takes precedence over the PublicKey query value. Unlike update and delete,
        /// this lookup is always limited to the caller's own subscriptions, even for system
        /// administrators.
        /// </summary>
        [HttpGet("/api/PushSubscriptions/{id}")]
        [HttpGet("/api/PushSubscriptions/ByPublicKey")]
        public async Task<ActionResult<GenericFindResponse<AdministratorPushSubscription>>> FindPushSubscription(
            [FromRoute] int? id,
            [FromQuery] FindPushSubscription request,
            CancellationToken ct = default
        )
        {
            using var db = await GetDb();
            var session = (await GetAdminSession());
            

            var query = db.PushSubscriptions.FilterSoftDeleted().Where(e => e.AdministratorId == session.AdministratorId);

            if(id is not null)
                query = query.Where(e => e.Id == id.Value);
            else if(!String.IsNullOrEmpty(request.PublicKey))
            {
                // Unencoded '+' characters in a query string are decoded as spaces, so they are
                // restored here. For example, a key sent as "ab+c" arrives as "ab c" and is turned
                // back into "ab+c" before the comparison.
                var publicKey = request.PublicKey.Replace(' ','+');
                query = query.Where(e => e.PublicKey == publicKey);
            }else
                return await ReturnValidationError(request, new ValidationResult("Identifer missing"));


            // A missing or foreign record comes back as a RecordNotFound validation error, not as
            // a 404.
            var sub = await query.FirstOrDefaultAsync(ct);
            if(sub is null)
                return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));

            return new OkObjectResult(new GenericFindResponse<AdministratorPushSubscription>(sub));
        }

        [HttpPut("/api/PushSubscriptions/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdatePushSubscription(
            [FromRoute] int id,
            [FromBody] GenericUpdateRequest request
        )
        {
            using var db = await GetDb();
            var session = (await GetAdminSession());
            
            // A system administrator can match any subscription id. Anyone else matches only their
            // own, and a non-matching id falls through to the 404 below.
            var sub = await db.PushSubscriptions.FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id && (session.IsSysAdmin || e.AdministratorId == session.AdministratorId));

            if(sub is null)
                return ReturnNotFoundError(nameof(id), id);


            // Copies the requested property values onto the tracked entity. Nothing is written
            // until SaveChangesAsync below.
            await ModelBinder.ModelBinder.Bind<AdministratorPushSubscription, MainDatabaseContext>(
                sub,
                request.Properties );

            var response = new GenericUpdateResponse();
            response.Id = sub.Id;
            // SaveChangesAsync returns the number of entries written, so Changes is 0 when the
            // bound values left the entity unchanged.
            response.Changes = await db.SaveChangesAsync();

            // The cache entries are removed after the save, so a read in between cannot put the
            // old values back.
            _tenantCacheClient.RemoveStartingWith(session.TenantId, $"WebPush::Subscriptions::Admin::{sub.AdministratorId}");
            _tenantCacheClient.RemoveStartingWith(session.TenantId, $"WebPush::Subscriptions::Partition::");
            _tenantCacheClient.Remove(session.TenantId, $"WebPush::Subscriptions::Subscription::{id}");
            _tenantCacheClient.Remove(session.TenantId, $"WebPush::AdminList");

            return new OkObjectResult(response);
        }

        /// <summary>
        /// Identifies the record either by route id or by the PublicKey query value, with id
        /// checked first. A system administrator's query spans all administrators' subscriptions.
        /// The response reuses GenericAddResponse to return the deleted record's id.
        /// </summary>
        [HttpDelete("/api/PushSubscriptions/{id}")]
        [HttpDelete("/api/PushSubscriptions/ByPublicKey")]
        public async Task<ActionResult<GenericAddResponse>> DeletePushSubscription([FromRoute] int? id, [FromQuery] RemovePushSubscription request)
        {
            using var db = await GetDb();
            var session = (await GetAdminSession());

            // The ownership check is built into the base query so that both identifier paths below
            // inherit it.
            var query = db.PushSubscriptions.FilterSoftDeleted().Where(e => session.IsSysAdmin || e.AdministratorId == session.AdministratorId);

            if(id is not null)
                query = query.Where(e => e.Id == id.Value);
            else if(!String.IsNullOrEmpty(request.PublicKey))
            {
                var publicKey = request.PublicKey.Replace(' ','+');
                query = query.Where(e => e.PublicKey == publicKey);
            }else
                return await ReturnValidationError(request, new ValidationResult("Identifer missing"));


            var sub = await query.FirstOrDefaultAsync();
            if(sub is null)
                return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));

            // The row is kept but marked deleted, so the FilterSoftDeleted calls in this
            // controller exclude it afterwards. Deleting it again therefore yields RecordNotFound.
            sub.DoSoftDelete();

            await db.SaveChangesAsync();

            _tenantCacheClient.RemoveStartingWith(session.TenantId, $"WebPush::Subscriptions::Admin::{sub.AdministratorId}");
            _tenantCacheClient.RemoveStartingWith(session.TenantId, $"WebPush::Subscriptions::Partition::");
            // Uses sub.Id rather than the route id because the record may have been found by
            // public key.
            _tenantCacheClient.Remove(session.TenantId, $"WebPush::Subscriptions::Subscription::{sub.Id}");
            _tenantCacheClient.Remove(session.TenantId, $"WebPush::AdminList");

            return new OkObjectResult(new GenericAddResponse{Id = sub.Id} );
        }


        /// <summary>
        /// The owner is always the calling administrator. The request body cannot choose another
        /// administrator.
        /// </summary>
        [HttpPost("/api/PushSubscriptions")]
        public async Task<ActionResult<GenericAddResponse>> AddPushSubscription([FromBody] AddPushSubscription request)
        {
            // Rejects an invalid body before any database context is opened.
            if(!ValidateModelState(out var result))
                return result;

            using var db = await GetDb();
            var session = (await GetAdminSession());

            var subscription = new AdministratorPushSubscription{
                AdministratorId = session.AdministratorId,
                Device = request.Device,
                CreatedOn = _timeProvider.UtcNow(),
                Endpoint = request.Endpoint,
                PublicKey = request.PublicKey,
                Auth = request.AuthSecret
            };

            db.PushSubscriptions.Add(subscription);

            // Saved before building the response so that subscription.Id holds the key assigned by
            // the database.
            await db.SaveChangesAsync();

            
            _tenantCacheClient.RemoveStartingWith(session.TenantId, $"WebPush::Subscriptions::Admin::{session.AdministratorId}");
            _tenantCacheClient.RemoveStartingWith(session.TenantId, $"WebPush::Subscriptions::Partition::");
            // A new record has no Subscription::{id} cache entry yet, so only the prefix and
            // admin-list entries are cleared.
            _tenantCacheClient.Remove(session.TenantId, $"WebPush::AdminList");



            return new OkObjectResult(new GenericAddResponse{Id = subscription.Id});
        }

    }

    /// <summary>
    /// AdministratorId binds from the query string, or from the route segment on the
    /// per-administrator route. Null means the caller's own subscriptions.
    /// </summary>
    public class QueryPushSubscriptions : GenericPagedRequest<AdministratorPushSubscription>
    {
        public int? AdministratorId { get; set; }
    }

    /// <summary>
    /// Read only when no id is present on the route.
    /// </summary>
    public class FindPushSubscription{
        public string PublicKey { get; set; }
    }

    /// <summary>
    /// Device must be 1 to 60 characters and free of the listed punctuation. All four fields are
    /// required, and AuthSecret is stored in the entity's Auth property.
    /// </summary>
    public class AddPushSubscription{
        [StringLength(60, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '\"', '~', ',')]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string Device {get;set;}

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string Endpoint {get;set;}

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string PublicKey {get;set;}

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string AuthSecret {get;set;}
    }

    /// <summary>
    /// Supplies the PublicKey lookup value for the ByPublicKey delete route.
    /// </summary>
    public class RemovePushSubscription{
        public int? Id { get; set; }
        public string PublicKey { get; set; }
    }
}
