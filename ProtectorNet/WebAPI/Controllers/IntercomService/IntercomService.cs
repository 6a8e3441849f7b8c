/*
 * Serves read-only HTTP endpoints that list, find and inspect intercoms and their call history.
 * Each action gets the caller's admin session, opens a tenant database that is disposed when the
 * action ends, and drops soft-deleted intercoms. It then narrows the query to what the session's
 * permissions allow before projecting or returning data. Live status is read from the in-memory
 * status tracker rather than the database. The call log action pages call records first and then
 * fills in destination names with one extra query per qualifying row.
 */
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    /// <summary>
    /// Every endpoint here is reachable only while the HasIntercoms feature is enabled, and the
    /// caller may authenticate with any of the three listed schemes.
    /// </summary>
    [FeatureGate(VendorFeatureFlags.Intercom)]
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class IntercomService : SydeRo
    {
        private readonly IntercomModelManager _intercomModelManager;
        private readonly IRecordingSessionStore _recordingSessionStore;
        /// <summary>
        /// Holds live device states; FindIntercomStatus reads intercom status from it under the
        /// owning recording server.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        private readonly IWebServerLink _webLink;
        private readonly INotificationProcessor _notificationProcessor;
        /// <summary>
        /// Supplies the integrator list returned by QueryAvailableIntegrators.
        /// </summary>
        private readonly IVendorFeatures _vendorFeatures;
        private readonly DoorPulseDispatcher _doorPulseDispatcher;
        private readonly IntercomOptions _intercomOptions;
        public IntercomService(IMultiTenantConfigurationManager mtfConfig, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IntercomModelManager intercomModelManager, IRecordingSessionStore recordingSessionStore, IStatusTracker statusTracker, IWebServerLink webLink, INotificationProcessor notificationProcessor, IVendorFeatures vendorFeatures, DoorPulseDispatcher doorPulseDispatcher, IntercomOptions intercomOptions)
            : base(mtfConfig, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _intercomOptions = intercomOptions;
            _intercomModelManager = intercomModelManager;
            _recordingSessionStore = recordingSessionStore;
            _statusTracker = statusTracker;
            _webLink = webLink;
            _notificationProcessor = notificationProcessor;
            _vendorFeatures = vendorFeatures;
            _doorPulseDispatcher = doorPulseDispatcher;
        }

        [HttpGet("/api/Intercoms/AvailableIntegrators")]
        public IActionResult QueryAvailableIntegrators()
        {
            // ToList copies the vendor's integrator sequence so the response carries a concrete
            // list.
            return Ok(new GenericValueResponse<List<IntercomIntegrationType>>(_vendorFeatures.IntercomIntegrators.ToList()));
        }

        /// <summary>
        /// All four routes share this action, and a route segment that is absent binds as null. For
        /// example, /api/Partitions/3/Intercoms sets only partitionId to 3, while siteId can come
        /// from the query string on any route.
        /// </summary>
        [HttpGet("/api/Intercoms")]
        [HttpGet("/api/Intercoms/ByPrivilege/{permission}")]
        [HttpGet("/api/RecordingServers/{recordingServerId}/Intercoms")]
        [HttpGet("/api/Partitions/{partitionId}/Intercoms")]
        public async Task<ActionResult<GenericPagedResponse<IntercomQueryDTO>>> QueryIntercoms([FromQuery] GenericPagedRequest<IntercomQueryDTO> request,
            [FromRoute] int? recordingServerId, [FromRoute] int? partitionId, [FromRoute] Permissions? permission, [FromQuery] int? siteId, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // The base query holds non-deleted intercoms the session may see. The optional
            // permission from the ByPrivilege route is passed next to Modify_System, and
            // FilterActorByPermission decides how the two combine.
            var query = db.Intercoms
                .Include(e => e.Site)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms, permission);

            // Filters through the integration navigation, so only intercoms whose integration
            // points at this recording server remain.
            if (recordingServerId.HasValue)
                query = query.Where(e=>e.Integration.RecordingServerId == recordingServerId.Value);

            // Filters on the recording server's partition, not on the site partition used by the
            // permission filter above, so the two partitions can differ.
            if (partitionId.HasValue)
                query = query.Where(e => e.Integration.RecordingServer.PartitionId == partitionId.Value);

            if (siteId.HasValue)
                query = query.Where(e => e.SiteId == siteId.Value);

            // Projecting inside the query lets the database return only DTO columns.
            // OptionalFilter runs after the projection, so client filters are written against
            // IntercomQueryDTO property names.
            var finalQuery = query.Select(e => new IntercomQueryDTO() 
                {
                    Id = e.Id,
                    Name = e.Name,
                    Description = e.Description,
                    InterfaceType = e.InterfaceType,
                    Model = e.Model,
                    FirmwareVersion = e.FirmwareVersion,
                    SerialNumber = e.SerialNumber,
                    CreatedOn = e.CreatedOn,
                    LastUpdated = e.LastUpdated,
                    SiteId = e.SiteId,
                    Site = e.Site.Name,
                    PartitionId = e.Site.PartitionId,
                    IntercomIntegrationId = e.IntercomIntegrationId,
                    IntegrationType = e.Integration.IntegrationType,
                    Address = e.Integration.Address,
                    RecordingServerId = e.Integration.RecordingServerId,
                    RecordingServer = e.Integration.RecordingServer.Name,
                })
                .OptionalFilter(request.Filter);


            // Passes ascending Name as the order definition to the shared paging helper, which
            // produces the page and totals for the request.
            return Ok(await DefaultPagedResponse(finalQuery, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(IntercomQueryDTO.Name))));
        }

        [HttpGet("/api/Intercoms/{id}")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<Intercom>>> FindIntercom([FromRoute] int id, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // Finding no intercom and lacking permission both end in the same 404, so callers
            // cannot tell a hidden intercom from one that does not exist.
            var intercom = await db.Intercoms
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms)
                .FirstOrDefaultAsync(x => x.Id == id, ct);

            if (intercom == null)
                return ReturnNotFoundError(nameof(id), id);

            return Ok(new GenericFindResponse<Intercom>(intercom));
        }

        [HttpGet("/api/Intercoms/{id}/Status")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<IntercomStatusEntity>> FindIntercomStatus([FromRoute] int id, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // Integration must be loaded here because the status lookup below reads
            // Integration.RecordingServerId from the loaded entity.
            var intercom = await db.Intercoms
                .Include(e=>e.Integration)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms)
                .FirstOrDefaultAsync(x => x.Id == id, ct);

            if (intercom == null)
                return ReturnNotFoundError(nameof(id), id);

            // Status entries are stored as children of their recording server, so the lookup needs
            // the tenant, the server id and the intercom id. The as cast yields null when the
            // entry is missing or is not an intercom status, and both cases return 404.
            IntercomStatusEntity? status = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.CameraIntegrator, intercom.Integration.RecordingServerId, StatusEntityCategory.Intercom, intercom.Id) as IntercomStatusEntity;
            if (status == null)
                return ReturnNotFoundError(nameof(id), id);

            return Ok(status);
        }

        [HttpGet("/api/Intercoms/{id}/CallLog")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericPagedResponse<CallLogDTO>>> QueryIntercomCallLog([FromRoute] int id, [FromQuery] GenericPagedRequest<CallLogDTO> request, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Call logs use a different access rule from the other actions. The check uses
            // Operate_View_Cameras and the recording server's partition, not Modify_System and the
            // site's partition.
            var intercom = await db.Intercoms
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Integration.RecordingServer.PartitionId, e => e.Id, Permissions.View_Intercom_CallLog)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct);

            if (intercom == null)
                return ReturnNotFoundError(nameof(id), id);



            // Only calls whose source is this intercom are selected. Apartment becomes an empty
            // string when no apartment is linked. Each attached notification is labelled Door,
            // Elevator or empty. An elevator device name gets its floor appended, so elevator Lift
            // A at floor 3 reads "Lift A (3)".
            var callLogs = db.CallLogs.Where(e => e.SourceType == CallSourceType.Intercom && e.SourceId == intercom.Id)
                .Select(e => new CallLogDTO()
                {
                    Id = e.Id,
                    CallTime = e.CallTime,
                    State = e.State,
                    Extension = e.Extension,
                    DestinationType = e.DestinationType,
                    DestinationId = e.DestinationId,
                    AnswerTime = e.AnswerTime,
                    Duration = e.Duration,
                    ApartmentId = e.ApartmentId,
                    Apartment = e.Apartment != null ? e.Apartment.Name : "",
                    Notifications = e.Notifications.Select(f => new CallLogNotificationDTO()
                    {
                        Time = f.Notification.UtcTime,
                        StateType = f.Notification.StateType,
                        StateValue = f.Notification.StateVal,
                        DeviceType = f.Notification.DoorNotification != null ? "Door" : f.Notification.ElevatorNotification != null ? "Elevator" : "",
                        DeviceId = f.Notification.DoorNotification != null ? f.Notification.DoorNotification.DoorId : f.Notification.ElevatorNotification != null ? f.Notification.ElevatorNotification.ElevatorId : 0,
                        Device = f.Notification.DoorNotification != null ? f.Notification.DoorNotification.Door.Name : f.Notification.ElevatorNotification != null ? f.Notification.ElevatorNotification.Elevator.Name + " (" + f.Notification.FloorNotification.Floor.Name + ")" : ""
                    }).ToList()
                }).OptionalFilter(request.Filter);

            // Passes descending CallTime as the order, so the newest call comes first, and only
            // the requested page is materialised.
            var results = await DefaultPagedResponse(callLogs, request, ct, new OrderByDefinition(OrderByDirection.Descending, nameof(CallLogDTO.CallTime)));

            // Names are resolved after paging, so the extra lookups cover only rows on the current
            // page. Each Admin or User row costs one more database query.
            foreach (var result in results.Results)
            {
                // Rows without a destination type keep DestinationName unset, as do destination
                // types other than Admin and User.
                if (!result.DestinationType.HasValue) continue;
                switch (result.DestinationType.Value)
                {
                    case CallDestinationType.Admin:
                        {
                            // DestinationId is stored as a string. int.Parse throws if it is not a
                            // whole number, which fails the whole request.
                            int adminId = int.Parse(result.DestinationId);
                            // A soft-deleted or missing administrator yields a null name.
                            // Otherwise the name is first and last name joined by one space.
                            result.DestinationName = await db.Administrators.FilterSoftDeleted().Where(e => e.Id == adminId).Select(e => e.FirstName + " " + e.LastName).FirstOrDefaultAsync(ct);
                            break;
                        }

                    case CallDestinationType.User:
                        {
                            int userId = int.Parse(result.DestinationId);
                            // Same lookup as for administrators, run against users, and it also
                            // yields null for deleted or missing users.
                            result.DestinationName = await db.Users.FilterSoftDeleted().Where(e => e.Id == userId).Select(e => e.FirstName + " " + e.LastName).FirstOrDefaultAsync(ct);
                            break;
                        }
                }
            }

            return Ok(results);
        }

        [HttpGet("/api/Intercoms/{id}/Doors")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericListResponse<IntercomDoorAssociation>>> FindIntercomDoorAssociations([FromRoute] int id, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // Doors is loaded in the same query because the response returns that collection
            // straight from the entity.
            var intercom = await db.Intercoms
                .Include(e => e.Doors)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms)
                .FirstOrDefaultAsync(x => x.Id == id, ct);

            if (intercom == null)
                return ReturnNotFoundError(nameof(id), id);

            // Returns the association entities as stored, which is an empty list when the intercom
            // has no linked doors.
            return Ok(new GenericListResponse<IntercomDoorAssociation>(intercom.Doors));
        }

        [HttpGet("/api/Intercoms/{id}/Elevators")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericListResponse<IntercomElevatorAssociation>>> FindIntercomElevatorAssociations([FromRoute] int id, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // Elevators is loaded up front because the response is built from this navigation
            // collection.
            var intercom = await db.Intercoms
                .Include(e => e.Elevators)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e=>e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms)
                .FirstOrDefaultAsync(x => x.Id == id, ct);

            if (intercom == null)
                return ReturnNotFoundError(nameof(id), id);

            // Returns the elevator associations as loaded, and the list is empty when none are
            // linked.
            return Ok(new GenericListResponse<IntercomElevatorAssociation>(intercom.Elevators));
        }
    }
}
