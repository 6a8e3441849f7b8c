/*
 * Serves an administrator's web push subscriptions over REST: paged query, lookup by id or public
 * key, add, property-bag update and soft delete. Each handler gets the tenant database and admin
 * session from the base class, then limits rows to those not soft deleted and, except where the
 * caller is a system administrator, to the caller's own administrator id. Add, update and delete
 * save first and then evict tenant cache entries under the WebPush keys, so cached subscription
 * and administrator lists are rebuilt on their next read. The whole controller needs the
 * EnableWebPush feature flag and cookie or API key authentication.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Newtonsoft.Json;

namespace ProtectorNet.WebServices.WebPushService;

    /*
     * # Api Requests & Responses Format #

        Root Paths :
        `/api/PushSubscriptions`

    * QueryPushSubscriptions  ( GET `/api/PushSubscriptions` )
    It returns paginated list of push subscriptions
    Request: QueryPushSubscriptions
    Response: IPagedResultSet<AdministratorPushSubscription>

    * FindPushSubscription  ( GET `/api/PushSubscriptions/{Id}` | GET `/api/PushSubscriptions/ByPublicKey` )
    It returns a push subscription by subscription Id
    Request: FindPushSubscription
    Response: GenericFindResponse<AdministratorPushSubscription>

    * AddPushSubscription ( POST ` api/PushSubscriptions` )
    It adds push subscription
    Request: AddPushSubscription
    Response: GenericAddResponse

    * UpdatePushSubscription ( PUT ` api/PushSubscriptions/{Id}` )
    It updates push subscription
    Request: GenericUpdateRequest
    Response: GenericUpdateResponse

    * DeletePushSubscription ( DELETE ` api/PushSubscriptions/{Id}` | DELETE ` api/PushSubscriptions/ByPublicKey` )
    It deletes push subscription
    Request: RemovePushSubscription
    Response: GenericAddResponse
    */

    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [FeatureGate(CommonActors.VendorFeatureFlags.EnableWebPush)]
    public class WebPushController : SydeRo
    {
        /// <summary>
        /// Gives the CreatedOn stamp for new subscriptions, so tests can fix the clock.
        /// </summary>
        private readonly ProtectorNet.DateHelpers.ITimeProvider _timeProvider;
        /// <summary>
        /// Used only to evict WebPush cache keys after a write, scoped by the session's tenant id.
        /// </summary>
        private readonly ProtectorNet.CacheTools.ITenantCacheClient _tenantCacheClient;

        public WebPushController(	
        ProtectorNet.DateHelpers.ITimeProvider timeProvider, ProtectorNet.CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager, ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator dbLocator, ProtectorNet.ACE.Server.ILinkingManager linkingManager, ProtectorNet.AdminActivity.IAdminActivityFactory adminActivityFactory, ProtectorNet.Auth.Abstract.IPrivilegeCache privilegeCache, ProtectorNet.CacheTools.ITenantCacheClient tenantCacheClient) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _timeProvider = timeProvider;
            _tenantCacheClient = tenantCacheClient;
        }
        
        [HttpGet("/api/PushSubscriptions")]
        [HttpGet("/api/Administrators/{AdministratorId}/PushSubscriptions")]
        public async Task<ActionResult<IPagedResultSet<ProtectorNet.Db.AdministratorPushSubscription>>> QueryPushSubscriptions([FromQuery] QueryPushSubscriptions request, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The AdministratorId route segment, when it parses as an int, overrides any
            // AdministratorId bound from the query string; a value that does not parse leaves the
            // bound value as it is.
            if (RouteData.Values.TryGetValue("AdministratorId", out var routeAdministratorId) && int.TryParse(routeAdministratorId?.ToString(), out var parsedAdministratorId))
                request.AdministratorId = parsedAdministratorId;
            
            // Soft-deleted rows are dropped before the caller's optional filter is applied.
            var subs = db.PushSubscriptions.FilterSoftDeleted().OptionalFilter(request.Filter);

            if (request.AdministratorId != null)
            {
                // A non-sysadmin may name only their own id: administrator 7 asking for 7 is
                // served, asking for 9 gets an AdminNotFound validation error instead of an access
                // error.
                if (session.IsSysAdmin || request.AdministratorId == session.AdministratorId)
                    subs = subs.Where(e => e.AdministratorId == request.AdministratorId.Value);
                else
                    return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound));
            }
            else
            {
                // With no administrator given, even a system administrator sees only their own
                // subscriptions.
                subs = subs.Where(e => e.AdministratorId == session.AdministratorId);
            }

            // Paging comes from the request, with ascending Id as the default order.
            return new OkObjectResult(await DefaultPagedResponse(subs, request, ct, new OrderByDefinition(OrderByDirection.Asc, nameof(ProtectorNet.Db.AdministratorPushSubscription.Id))));
        }

        [HttpGet("/api/PushSubscriptions/{Id}")]
        [HttpGet("/api/PushSubscriptions/ByPublicKey")]
        public async Task<ActionResult<GenericFindResponse<ProtectorNet.Db.AdministratorPushSubscription>>> FindPushSubscription([FromRoute] int? id, [FromQuery] FindPushSubscription request, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            
            // Unlike update and delete, find has no sysadmin exception, so it only ever returns
            // the caller's own subscription.
            var query = db.PushSubscriptions.FilterSoftDeleted().Where(e => e.AdministratorId == session.AdministratorId);
            
            // A route id wins; the public key is used only when no id is in the route.
            if (id.HasValue)
                query = query.Where(e => e.Id == id.Value);
            else if (!string.IsNullOrEmpty(request.PublicKey))
            {
                // In a query string an unescaped '+' decodes to a space, so spaces are turned back
                // into '+' before comparing with the stored key.
                var publicKey = request.PublicKey.Replace(' ', '+');
                query = query.Where(e => e.PublicKey == publicKey);
            }
            else
                return await ReturnValidationError(request, new ValidationResult("Identifer missing"));
            
            // A null result below covers both a missing row and one owned by another
            // administrator.
            var sub = await query.FirstOrDefaultAsync(ct);

            if (sub == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));
            
            return new OkObjectResult(new GenericFindResponse<ProtectorNet.Db.AdministratorPushSubscription>(sub));
        }

        [HttpPost("/api/PushSubscriptions")]
        public async Task<ActionResult<GenericAddResponse>> AddPushSubscription([FromBody] AddPushSubscription request)
        {
            ActionResult validation = null;
            // Model binding and attribute errors return before the database is opened.
            if (!ValidateModelState(ref validation))
                return validation;

            var db = await GetDb();
            var session = await GetAdminSession();

            // The owner comes from the session, so a caller can only register subscriptions for
            // themselves; AuthSecret is stored in the Auth column.
            var sub = new ProtectorNet.Db.AdministratorPushSubscription()
            {
                AdministratorId = session.AdministratorId,
                Device = request.Device,
                CreatedOn = _timeProvider.UtcNow(),
                Endpoint = request.Endpoint,
                PublicKey = request.PublicKey,
                Auth = request.AuthSecret,
            };

            db.PushSubscriptions.Add(sub);
            // Saving first assigns sub.Id for the response and keeps the cache eviction after the
            // row exists.
            await db.SaveChangesAsync();

            // The caller's admin-scoped entries and the admin list are removed; all
            // partition-scoped entries are removed too, since the partitions affected are not
            // worked out here.
            _tenantCacheClient.RemoveStartingWith(session.TenantId, "WebPush::Subscriptions::Admin::" + session.AdministratorId);
            _tenantCacheClient.RemoveStartingWith(session.TenantId, "WebPush::Subscriptions::Partition::");
            _tenantCacheClient.Remove(session.TenantId, "WebPush::AdminList");

            return new OkObjectResult(new GenericAddResponse { Id = sub.Id});
        }
        
        [HttpPut("/api/PushSubscriptions/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdatePushSubscription([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // A system administrator can update any subscription; others only their own, and any
            // other id yields the same not-found response.
            var sub = await db.PushSubscriptions.FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id && (session.IsSysAdmin || e.AdministratorId == session.AdministratorId));

            if (sub == null)
                return ReturnNotFoundError("id", id);

            // Copies the request's property bag onto the tracked entity, so only the named
            // properties change.
            await ProtectorNet.ModelBinder.ModelBinder.Bind<ProtectorNet.Db.AdministratorPushSubscription, ProtectorNet.Db.MainDatabaseContext>(sub, request.Properties);

            // Changes holds the count of rows written by SaveChangesAsync.
            var result = new GenericUpdateResponse {Id = sub.Id, Changes = await db.SaveChangesAsync()};

            // Eviction uses the subscription's owner, not the caller, so a sysadmin editing
            // another administrator's subscription clears that owner's cached entries.
            _tenantCacheClient.RemoveStartingWith(session.TenantId, "WebPush::Subscriptions::Admin::" + sub.AdministratorId);
            _tenantCacheClient.RemoveStartingWith(session.TenantId, "WebPush::Subscriptions::Partition::");
            _tenantCacheClient.Remove(session.TenantId, "WebPush::Subscriptions::Subscription::" + id);
            _tenantCacheClient.Remove(session.TenantId, "WebPush::AdminList");

            return new OkObjectResult(result);
        }

        [HttpDelete("/api/PushSubscriptions/{Id}")]
        [HttpDelete("/api/PushSubscriptions/ByPublicKey")]
        public async Task<ActionResult<GenericAddResponse>> DeletePushSubscription([FromRoute] int? id, [FromQuery] RemovePushSubscription request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            
            // Deletion is scoped like update: sysadmins reach every subscription, others only
            // their own.
            var query = db.PushSubscriptions.FilterSoftDeleted().Where(e => session.IsSysAdmin || e.AdministratorId == session.AdministratorId);
            
            if (id.HasValue)
                query = query.Where(e => e.Id == id.Value);
            else if (!string.IsNullOrEmpty(request.PublicKey))
            {
                var publicKey = request.PublicKey.Replace(' ', '+');
                query = query.Where(e => e.PublicKey == publicKey);
            }
            else
                return await ReturnValidationError(request, new ValidationResult("Identifer missing"));
            
            var sub = await query.FirstOrDefaultAsync();

            if (sub == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));

            // The row is marked deleted rather than removed; FilterSoftDeleted hides it
            // afterwards, so deleting it a second time returns RecordNotFound.
            sub.DoSoftDelete();

            await db.SaveChangesAsync();

            _tenantCacheClient.RemoveStartingWith(session.TenantId, "WebPush::Subscriptions::Admin::" + sub.AdministratorId);
            _tenantCacheClient.RemoveStartingWith(session.TenantId, "WebPush::Subscriptions::Partition::");
            _tenantCacheClient.Remove(session.TenantId, "WebPush::Subscriptions::Subscription::" + sub.Id);
            _tenantCacheClient.Remove(session.TenantId, "WebPush::AdminList");

            return new OkObjectResult(new GenericAddResponse { Id = sub.Id});
        }
    }

    public class QueryPushSubscriptions : ProtectorNet.WebAPI.Common.DTOs.GenericPagedRequest<ProtectorNet.Db.AdministratorPushSubscription>
    {
        /// <summary>
        /// May be replaced by the AdministratorId route segment in QueryPushSubscriptions.
        /// </summary>
        public int? AdministratorId { get; set; }
    }

    public class FindPushSubscription
    {
        /// <summary>
        /// Used only when no id is in the route; spaces are read back as '+'.
        /// </summary>
        public string PublicKey {get; set;}
    }

    public class AddPushSubscription
    {
        /// <summary>
        /// Device must be 1 to 60 characters and free of the listed punctuation; null fails
        /// Required.
        /// </summary>
        [StringLength(60, MinimumLength = 1, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [CommonValidators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired" )]
        public string? Device { get; set; }

        /// <summary>
        /// Endpoint, PublicKey and AuthSecret are required but not length-checked, and are stored
        /// as given.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired" )]
        public string? Endpoint { get; set; }
        
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired" )]
        public string? PublicKey { get; set; }
        
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired" )]
        public string? AuthSecret { get; set; }
    }

    public class RemovePushSubscription
    {
        public int? Id { get; set; }
        public string PublicKey {get; set;}
    }
