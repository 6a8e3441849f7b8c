/*
 * Serves the administrator endpoints: privilege templates, an administrator's own or grouped
 * privileges, reachable partitions, the permission catalogue, a keep-alive echo, administrators
 * able to approve visits, and service-account API keys. Each async action first gets the admin
 * session and a tenant database context from the base class. It then filters entities through
 * shared query extensions that drop soft-deleted rows, bind rows to the session's customer, or
 * restrict them by permission. Privilege data from templates and from stored rows is grouped into
 * the same permission-keyed dictionary of PrivilegeInfo. Key generation caps the requested expiry,
 * records an admin activity, and saves both through one SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AdministratorService
{
    /// <summary>
    /// Administrators Management
    /// </summary>
    [ServiceDescription("Administrators Service", "Manage administrators and permissions")]
    [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class AdministratorController : SydeRo
    {
        private readonly ILinkingCachedDataManager _linkingCachedDataManager;
        private readonly ITimeProvider _timeProvider;
        private readonly IPermissionManager _permissionManager;
        private readonly ITenantFidoProvider _fidoProvider;
        private readonly IAuthConfigManager _authConfigManager;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly IVendorFeatures _vendorFeatures;
        private readonly IPathLocator _pathLocator;
        private readonly IRealtimeSessionStore _realtimeSessionStore;
        /// <summary>
        /// Holds MaxAPIKeyExpiry, which GenerateAPIKey uses as an upper bound on the requested key
        /// expiry whenever it is greater than zero.
        /// </summary>
        private readonly AuthOptions _authOptions;

        /// <summary>
        /// Passes the configuration, database-locator, linking, activity and privilege-cache
        /// dependencies to the base class and keeps the rest for this controller's actions.
        /// </summary>
        public AdministratorController(
            ITimeProvider timeProvider,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IPermissionManager permissionManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingCachedDataManager linkingCachedDataManager,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache,
            ITenantFidoProvider fidoProvider,
            IAuthConfigManager authConfigManager,
            IEmailConfigManager emailConfigManager,
            IVendorFeatures vendorFeatures,
            IPathLocator pathLocator,
            IRealtimeSessionStore realtimeSessionStore,
            AuthOptions authOptions)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _linkingCachedDataManager = linkingCachedDataManager;
            _timeProvider = timeProvider;
            _permissionManager = permissionManager;
            _fidoProvider = fidoProvider;
            _authConfigManager = authConfigManager;
            _emailConfigManager = emailConfigManager;
            _vendorFeatures = vendorFeatures;
            _pathLocator = pathLocator;
            _realtimeSessionStore = realtimeSessionStore;
            _authOptions = authOptions;
        }

        [RequiresSysAdmin]
        [Microsoft.AspNetCore.Mvc.HttpGet("/api/PrivilegeTemplates")]
        public async Task<ActionResult<GenericPagedResponse<PrivilegeTemplate>>> QueryPrivilegeTemplates([Microsoft.AspNetCore.Mvc.FromQuery] GenericPagedRequest<PrivilegeTemplate> request = null, CancellationToken ct = default)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // Templates marked soft-deleted are excluded before any caller-supplied filter is
            // applied.
            var query = db.PrivilegeTemplates
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // Ascending Name is passed as the ordering definition for the paged result.
            var response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.ASC, nameof(PrivilegeTemplate.Name)));

            return new OkObjectResult(response);
        }

        [RequiresSysAdmin]
        [Microsoft.AspNetCore.Mvc.HttpGet("/api/PrivilegeTemplates/{id}/Privileges/{scopeId}")]
        public async Task<ActionResult<FindAdministratorPrivilegesResponse>> GetPrivilegeTemplate([Microsoft.AspNetCore.Mvc.FromRoute] int id, [Microsoft.AspNetCore.Mvc.FromRoute] int scopeId)
        {
            var session = await GetAdminSession();

            using var db = await GetDb();

            // Looks the template up by id alone, and a miss returns 404 carrying that id.
            var privilegeTemplate = await db.PrivilegeTemplates.Where(e => e.Id == id).FirstOrDefaultAsync();

            if (privilegeTemplate == null)
                return new NotFoundObjectResult(id);
            // Template holds JSON whose Allow and Deny members are themselves JSON-encoded string
            // arrays, so each needs a second deserialization.
            var privileges = JsonConvert.DeserializeObject<PrivilegeTemplateItem>(privilegeTemplate.Template);

            var allowArray = JsonConvert.DeserializeObject<string[]>(privileges.Allow);
            var denyArray = JsonConvert.DeserializeObject<string[]>(privileges.Deny);

            // All allow entries are added before all deny entries, so an id present in both lists
            // ends up with its allow entry first in that permission's list.
            var privilegeArray = new List<PrivilegeTemplateArrayItem>();

            foreach (var item in allowArray)
                privilegeArray.Add(new PrivilegeTemplateArrayItem() { Allow = true, Id = item });
            foreach (var item in denyArray)
                privilegeArray.Add(new PrivilegeTemplateArrayItem() { Allow = false, Id = item });

            var privilegeResult = new Dictionary<Permissions, List<PrivilegeInfo>>();

            foreach (var privilege in privilegeArray)
            {
                // Ids that do not parse as a Permissions name are skipped silently rather than
                // failing the request.
                if (!Enum.TryParse<Permissions>(privilege.Id, out var permission))
                    continue;

                var permissionAttribute = AttributeHelper.GetAttribute<PermissionAttribute>(permission);
                var category = permissionAttribute.Category;
                var scope = permissionAttribute.Scope;

                //filter out irrelevant permissions
                //filters out sys scope and system category permissions if attempting to add a privilege template to a specified scope (not sys)
                if ((scopeId != 0 && (scope == PermissionScope.Global || category == PermissionCategory.System)))
                    continue;

                // Entries are grouped per permission, and a repeated id appends a further
                // PrivilegeInfo instead of replacing the first.
                if (!privilegeResult.TryGetValue(permission, out var privList))
                {
                    privList = new List<PrivilegeInfo>();
                    privilegeResult.Add(permission, privList);
                }

                // Template entries carry no actor or security group. PartitionId is null when
                // scopeId is 0 and otherwise is scopeId itself.
                privList.Add(new PrivilegeInfo()
                {
                    Allow = privilege.Allow,
                    ActorId = null,
                    PartitionId = scopeId == 0 ? null : scopeId,
                    SecurityGroupId = null
                });
            }

            return new FindAdministratorPrivilegesResponse() { Privileges = privilegeResult };
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("/api/Administrators/{id}/Privileges")]
        public async Task<ActionResult<FindAdministratorPrivilegesResponse>> FindAdministratorPrivileges([Microsoft.AspNetCore.Mvc.FromRoute] int id, [Microsoft.AspNetCore.Mvc.FromQuery] bool includeGroups = false)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // A caller who is not a system administrator may read only their own privileges and
            // gets 401 for any other id.
            if (!session.IsSysAdmin &&  id != session.AdministratorId)
            {
                return Unauthorized();
            }

            var securityGroups = new List<int>();

            // When includeGroups is false the list stays empty, so only rows assigned directly to
            // the administrator match below. When true, it collects the administrator's security
            // groups within the session's customer, leaving out deleted groups and soft-deleted
            // administrators.
            if (includeGroups)
            {
                securityGroups = await db.Administrators.BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Where(e => e.Id == id)
                    .SelectMany(e => e.SecurityGroups)
                    .Where(e => e.SecurityGroup.DeletedOn == null)
                    .Select(e => e.SecurityGroupId)
                    .ToListAsync();
            }

            /*restrict by id */
            var privileges = await db.Privileges
                .Where(e => e.AdministratorId.HasValue && e.AdministratorId == id || e.SecurityGroupId.HasValue && securityGroups.Contains(e.SecurityGroupId.Value))
                    .OrderByDescending(e => e.Priority)
                    .ToListAsync();

            // Rows arrive in descending Priority, and this loop keeps that order inside each
            // permission's list, so the first entry for a permission comes from its
            // highest-priority row.
            var privilegeResult = new Dictionary<Permissions, List<PrivilegeInfo>>();

            foreach(var privilege in privileges)
            {
                // Stored permission ids that no longer match a Permissions name are ignored.
                if (!Enum.TryParse<Permissions>(privilege.PermissionId, out var permission))
                    continue;

                if (!privilegeResult.TryGetValue(permission, out var privList))
                {
                    privList = new List<PrivilegeInfo>();
                    privilegeResult.Add(permission, privList);
                }

                privList.Add(new PrivilegeInfo() {
                    Allow = privilege.Allow,
                    ActorId = privilege.ActorId,
                    PartitionId = privilege.PartitionId,
                    SecurityGroupId = privilege.SecurityGroupId
                });
            }

            return new FindAdministratorPrivilegesResponse() { Privileges = privilegeResult };
        }

        [ProtectorNet.ServiceReturnType(typeof(AvailablePartitionsResponse))]
        [Microsoft.AspNetCore.Mvc.HttpGet("/api/Administrators/AvailablePartitions")]
        public async Task<ActionResult<AvailablePartitionsResponse>> QueryAvailablePartitions()
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Returns a map from partition Id to Name for the session customer's non-deleted
            // partitions, limited to those where the session holds CanGetBasicAlarmInfo.
            return new OkObjectResult(new AvailablePartitionsResponse(await db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterPartitionByPermission(session, Permissions.View_AlarmPartitions)
                .FilterSoftDeleted()
                .ToDictionaryAsync(a => a.Id, a => a.Name)));
        }

        [ProtectorNet.ServiceReturnType(typeof(AvailablePermissionsResponse))]
        [Microsoft.AspNetCore.Mvc.HttpGet("/api/Administrators/AvailablePermissions")]
        public ActionResult<AvailablePermissionsResponse> QueryAvailablePermissions()
        {
            // Lists every permission the permission manager knows about, in the order of its
            // dictionary values.
            return new AvailablePermissionsResponse()
            {
                Permissions = _permissionManager.GetPermissions().Values.ToList()
            };
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("/api/Keep-Alive")]
        [Microsoft.AspNetCore.Mvc.HttpPost("/api/Keep-Alive")]
        [Microsoft.AspNetCore.Mvc.HttpPut("/api/Keep-Alive")]
        public object KeepAlive(KeepAliveRequest request)
        {
            // Returns the caller's Echo value unchanged. A missing request body yields a null Echo
            // rather than an error.
            return new KeepAliveResponse()
            {
                Echo = request?.Echo
            };
        }


        /// <summary>
        /// Query administrators related to a visit based on complex criteria used to generate
        /// a list to let a source that can approve visit solicite approval from the target administrators
        /// </summary>
        /// <param name="request">Query administrator approval request</param>
        /// <returns>Administrators that can approve a visit</returns>
        [RequiresAccessToAnyPartition(Permissions.Request_Visits)]
        [Microsoft.AspNetCore.Mvc.HttpGet("/api/Administrators/Approve")]
        public async Task<ActionResult<GenericPagedResponse<Administrator>>> QueryVisitApprovableAdministrators([Microsoft.AspNetCore.Mvc.FromQuery] QueryAdministrators request, int partitionId /* for access attribute */)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Candidates are non-deleted administrators who hold CanApproveVisit as decided by the
            // permission filter applied against the session.
            var admins = db.Administrators
                .FilterSoftDeleted()
                .FilterAdministratorsByPermission(session, Permissions.Approve_Visits);

            // With no ordering supplied, or an empty list, results are sorted by FirstName and
            // then LastName, both ascending. Otherwise the caller's ordering is used as given.
            var response = await DefaultPagedResponse(admins, request,
                request.OrderByDefintion == null || request.OrderByDefintion.Count == 0
                ? new List<OrderByDefinition>() { new OrderByDefinition(OrderByDirection.ASC, nameof(Administrator.FirstName)), new OrderByDefinition(OrderByDirection.ASC, nameof(Administrator.LastName)) }.ToArray()
                : request.OrderByDefintion.ToArray());

            return new OkObjectResult(response);
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("/api/ServiceAccounts")]
        [Microsoft.AspNetCore.Mvc.HttpPost("/api/ServiceAccounts/{administratorId}")]
        [SwaggerNotDocumented]
        [RequiresSysAdmin]
        public async Task<ActionResult<ServiceAccountResponse>> GenerateAPIKey([Microsoft.AspNetCore.Mvc.FromRoute] int? administratorId, [Microsoft.AspNetCore.Mvc.FromBody] GenerateAPIRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Without a route id, the key is issued for the calling administrator.
            int? adminId = administratorId ?? session.AdministratorId;


            var admin = await db.Administrators.FilterSoftDeleted().Where(a => a.Id == adminId).FirstOrDefaultAsync();

            // The 404 carries the route value, which is null when the caller's own id was used.
            if (admin is null) return new NotFoundObjectResult(administratorId);
            // When no request body is given, an expiry of 12 is used.
            var expiry = request?.Expiry ?? 12;
            // For example, with MaxAPIKeyExpiry 24 a requested Expiry of 48 becomes 24. A cap of 0
            // or less disables the limit.
            if (_authOptions.MaxAPIKeyExpiry > 0 && expiry > _authOptions.MaxAPIKeyExpiry)
                expiry = _authOptions.MaxAPIKeyExpiry;

            var result = APIKeyGenerator.GenerateAPIKey(admin, _timeProvider, expiry);

            // The activity is added to the same context, so the single SaveChanges below persists
            // it together with any changes key generation made to the administrator.
            _adminActivityFactory.Create(db, admin, ActivityType.Added, "ServiceAccount");

            await db.SaveChangesAsync();
            // The reported expiry is read from the administrator's ServiceAccountValidTo after key
            // generation, not from the requested value.
            return new OkObjectResult(new ServiceAccountResponse { ResponseKey = result, Expiry = admin.ServiceAccountValidTo.Value });
        }
    }
}
