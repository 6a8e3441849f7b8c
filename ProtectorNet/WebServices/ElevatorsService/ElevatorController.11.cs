/*
 * Exposes the elevator endpoints: add, update, delete, lookups, relay activation, timezone
 * assignment and bulk delete by panel. Each action creates its own database context from the
 * factory and a session from PrepareSession, and both are disposed when the action returns. Most
 * of the work is passed to static LiftCommonController helpers. Each helper result is checked with
 * IsNotSuccessfulStatusCode or IsOk, and a failing result is returned unchanged. Add and update
 * run the same sequence: link floors and timezones, process holiday groups, save, attach floor
 * time zones to group time zones, link relays, save, then sync floor time zone accesses to the
 * panel.
 */
using ProtectorNet.WebServices.ElevatorService;
using ProtectorNet.WebServices.ElevatorsService.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using NodaTime;
using LinqKit;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using STID.SDK_ASP_NET_WebAPI.Tools;
using ProtectorNet.WebAPI.Common.CommonParents;
using ProtectorNet.WebAPI.Reflecting.Abstractions;
using ProtectorNet.WebAPI.Reflecting;
using ProtectorNet.NCE;
using System.Data;
using ProtectorNet.WebServices.Signal.Hubs;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.WebAPI.Common.ControllerExtensions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.Enums;

namespace ProtectorNet.WebServices.ElevatorsService
{

    /// <summary>
    /// Web api controller to handle elevator operations (CRUD: Create, Read, Update, Delete).
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Elevators Service", "Manage elevators")]
    [FeatureGate(VendorFeatureFlags.Elevators)]
    public partial class ElevatorController(IDateTimeGetter dateTimeGetter, IDbContextFactory<MainDatabaseContext> mainDatabaseContextFactory, IHubContext<ElevatorHub, IElevatorHub> hubContext, MultiTenant.Abstract.IRelayStatusManager relayStatusManager, IPanelChangeTracker panelChangeTracker, StatusManager.Abstract.IStatusNotificationActionExecutor statusNotificationActionExecutor, IEventController eventController) : SydeRo
    {
        /// <summary>
        /// Adds a new elevator to database.
        /// </summary>
        /// <param name="request">New elevator data.</param>
        [HttpPut(Name = nameof(AddElevator))]
        [AuditTrail("Added elevator, name: {{attr:0={Name}}}", AuditSource.CurrentSession, AuditAction.ElevatorCreated)]
        [IgnoreInclusionDependentTableNameCheck]
        public async Task<ActionResult<GenericAddResponse>> AddElevator(AddElevator request)
        {
            // Rejects a missing body before any context or session is opened, so an empty request
            // allocates nothing.
            if (request == null)
                return EmApiErrorResponse(ApiErrorRes.MissingRequestBodyData);

            // The context and session belong to this call only, and the using blocks dispose them
            // on every early return as well.
            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                // The new elevator takes its fields from the request: a missing name becomes an
                // empty string and a missing UseFloorTimeZone flag becomes false.
                Elevator elevator = new();
                elevator.Name = request.Name ?? "";
                elevator.UseFloorTimeZone = request.UseFloorTimeZone ?? false;
                // The request's relay list is not copied here. It goes to LinkRelays further down,
                // which also needs the elevator's id.
                elevator.LinkedRelays = null;

                //Check if panel domain has any license

                if (request.PanelId == null)
                    return EmApiErrorResponse(ApiErrorRes.PanelIdRequired);

                // The session's current access must be an ElevatorPanel. The pattern binds
                // `panel`, whose Id and Alias are used for logging and relay linking.
                // request.PanelId is only checked for presence above.
                if ((await session.GetCurrentAccessOrRespond()) is not ElevatorPanel panel)
                    return EmNotFoundByIdResponse<ElevatorPanel>((int)request.PanelId!);

                // The license limit for UseElevator/Elevator is checked before anything is
                // written, and a failing check's own result is returned.
                ActionResult licenseStatusResult = await session.ValidateAndResetApiErrorIfMaxLimitExceeded<UseElevator, Elevator>();
                if (licenseStatusResult.IsNotSuccessfulStatusCode())
                    return licenseStatusResult;
                elevators_.LogInformation(panel.Alias, "Adding elevator by " + session.LoggableCurrentUserName(), elevator.Name);

                db.Elevators.Add(elevator);
                db.SaveChanges(); //To create id!

                // A new elevator has no existing links, so the linked timezones list is passed as
                // empty, while UpdateElevator passes request.LinkedTimezones. When the out list is
                // not null, it is handed to AttachFloorTimeZonesToGroupTimeZones after the next
                // save.
                ActionResult linkResult = LiftCommonController.LinkFloorsAndSyncPermissions(db, hubContext, eventController, elevator, request.TimeZones, [], out List<int>? newGroupFloorTimeZones);

                if (linkResult.IsNotSuccessfulStatusCode())
                    return linkResult;

                // Holiday groups are processed only when the list has at least one entry, whereas
                // UpdateElevator processes any non-null list, including an empty one.
                if (request.HolidayGroups != null && request.HolidayGroups.Count > 0)
                {
                    ActionResult holidayGroupsResult = LiftCommonController.ProcessHolidayGroups(db, request.HolidayGroups, elevator);
                    if (holidayGroupsResult.IsNotSuccessfulStatusCode())
                    {
                        return holidayGroupsResult;
                    }
                }

                // Commits the floor and holiday-group changes before the group-time-zone attach
                // and relay steps run.
                db.SaveChanges();

                // sycnPerms stays null when no new group floor time zones came back. Otherwise it
                // holds the integer pairs from AttachFloorTimeZonesToGroupTimeZones, which are
                // sent to the panel at the end.
                List<Tuple<int, int>>? sycnPerms;
                if (newGroupFloorTimeZones is not null)
                    sycnPerms = LiftCommonController.AttachFloorTimeZonesToGroupTimeZones(elevator, db, holidayGroups_, newGroupFloorTimeZones);
                else
                    sycnPerms = null;

                // Passes the panel and elevator ids, the requested relays, the ElevatorDelete
                // delegate and elevator-specific error codes to LinkRelays. The codes cover relays
                // required, relays out of range, relays already used, and one elevator per
                // controller panel.
                ActionResult linkRelaysResult = await LiftCommonController.LinkRelays(panel.Id, elevator.Id, session, db, hubContext, elevators_, mainDatabaseContextFactory, relayStatusManager, eventController, statusNotificationActionExecutor, elevatorRelayMaps_, dateTimeGetter, request.LinkedRelays, panelChangeTracker, elevators_, Lang.ElevatorLinkedRelays, (int)ApiErrorRes.LinkedRelaysRequired, (int)ApiErrorRes.LinkedRelaysOutOfRange, (int)ApiErrorRes.ElevatorRelaysAlreadyUsed, (int)ApiErrorRes.ControllerPanelCanOnlyHasOneElevator, LiftCommonController.ElevatorDelete);

                if (linkRelaysResult.IsNotSuccessfulStatusCode())
                {
                    return linkRelaysResult;
                }

                // Commits the relay links, so the panel sync below runs only after this request's
                // database writes are saved.
                db.SaveChanges();

                // The floor time zone accesses are pushed to the panel last, and only when pairs
                // were produced.
                if (sycnPerms is not null)
                    Modules.LiftCommonEngine.AddOrDeleteFloorTimeZoneAccessesToPanel(db, sycnPerms);

                // The response is built from the saved elevator, whose Id was assigned by the
                // first SaveChanges.
                return new GenericAddResponse(elevator);
            }
        }
        /// <summary>
        /// Deletes an existing elevator from database.
        /// </summary>
        /// <param name="elevatorId">Elevator id to delete</param>
        [HttpDelete(Name = nameof(DeleteElevator))]
        [AuditTrail("Deleted elevator, id: {{attr:0={ElevatorId}}}", AuditSource.Resource, AuditAction.ElevatorDeleted)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteElevator(int elevatorId)
        {
            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                // Warning text returned with the delete response. It stays null only when both
                // reachability checks pass, and it decides below whether a panel-side delete
                // failure is fatal.
                string? panelLoadException = null;

                // An unreachable panel does not stop the delete. The warning is recorded,
                // EmPanelConnectionFailed is called, and the method carries on.
                if (!await Modules.PanelReachability.IsPanelReachable(db, elevatorId, FloorOrElevatorType.Elevator, AspApplication.Host.Configuration["PanelTransferEncryptionKey"] ?? ""))
                {
                    panelLoadException = "Panel could not be reached but continued with elevator permanent delete.";
                    EmPanelConnectionFailed();
                }

                // The websocket-client check sets the same message as the panel check, so the
                // response does not show which of the two failed.
                if (!await Modules.PanelReachability.IsWebsocketClientReachable(db, elevatorId, FloorOrElevatorType.Elevator, AspApplication.Host.Configuration["PanelTransferEncryptionKey"] ?? ""))
                {
                    panelLoadException = "Panel could not be reached but continued with elevator permanent delete.";
                    EmPanelConnectionFailed();
                }

                // ElevatorDelete runs before the dependency checks, and its non-success result
                // ends the request.
                ActionResult deleteResult = await LiftCommonController.ElevatorDelete(session, db, elevatorId, hubContext, relayStatusManager, panelChangeTracker, elevatorRelayMaps_, elevators_, eventController, floors_);

                if (deleteResult.IsNotSuccessfulStatusCode())
                    return deleteResult;

                // Collects remote control panel SomaipIDs and ident siren ids tied to the elevator
                // itself. The FloorId == null filter leaves out rows that also reference a floor.
                ElevatorDepedencyResult dependencyResult = new();
                dependencyResult.SomaipIDs = [.. db.RemoteControlPanelRelayMaps
                    .Where(i => i.ElevatorId == elevatorId && i.FloorId == null)
                    .Select(i => i.SomaipID)];
                dependencyResult.IdentId = [.. db.IdentSirenMaps
                    .Where(i => i.ElevatorId == elevatorId && i.FloorId == null)
                    .Select(i => i.IdentSirenId)
                    ];

                // Both removability checks must pass before anything is removed on the panel or in
                // the database. The first failing check's result is returned.
                ActionResult areAllDependenciesRemoveable = LiftCommonController.IsLiftDependenciesRemoveable(db, dependencyResult);

                if (areAllDependenciesRemoveable.IsNotSuccessfulStatusCode())
                    return areAllDependenciesRemoveable;

                areAllDependenciesRemoveable = LiftCommonController.AreAssociatedFunctionsRemoveable(db, elevatorId, FloorOrElevatorType.Elevator);

                if (areAllDependenciesRemoveable.IsNotSuccessfulStatusCode())
                    return areAllDependenciesRemoveable;

                // The retry count is passed as the raw configuration string, and the encryption
                // key uses the same setting as the reachability checks.
                ActionResult protectorPanelDeleteResult = await LiftCommonController.ProtectorPanelDelete(db, elevatorId, FloorOrElevatorType.Elevator, AspApplication.Host.Configuration["PanelTransferEncryptionKey"] ?? "", AspApplication.Host.Configuration["ReachbilityTestRetryCount"]);

                // If the panel was reachable, a failed panel-side delete is returned. If it was
                // unreachable, the failure is tolerated and database removal continues.
                if (protectorPanelDeleteResult.IsNotSuccessfulStatusCode() && panelLoadException is null)
                    return protectorPanelDeleteResult;

                // Dependencies and associated functions are removed in memory, and the following
                // SaveChanges commits both together.
                LiftCommonController.RemoveDependencies(db, floors_, FloorOrElevatorType.Elevator, dependencyResult, elevatorId);
                LiftCommonController.DeleteAssociatedFunctions(db, elevatorId, FloorOrElevatorType.Elevator);

                db.SaveChanges();

                // The warning travels in the response, so the caller learns the panel was not
                // reached even though the delete succeeded.
                return new GenericDeleteResponse(elevatorId, panelLoadException);
            }
        }

        /// <summary>
        /// Gets the elevator data with given id.
        /// </summary>
        /// <param name="elevatorId">Elevator id</param>
        [HttpGet(Name = nameof(QueryElevatorById))]
        public async Task<ActionResult<Elevator>> QueryElevatorById(int elevatorId)
        {
            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                // The lookup, permission handling and response shaping all happen in
                // ElevatorGetById.
                return await LiftCommonController.ElevatorGetById(session, db, elevatorId, elevators_, panelChangeTracker);
            }
        }

        /// <summary>
        /// Gets available floors for elevators, to add as assigned floors.
        /// </summary>
        /// <param name="request">Query request data</param>
        [HttpGet(Name = nameof(QueryFloors))]
        public async Task<ActionResult<QueryResult<Floor>>> QueryFloors([FromQuery] QueryFloors request)
        {
            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                // The panel id comes from the session through the operators-only accessor and
                // restricts the shared query to that panel.
                var panelId = session.GetCurrentPanelIdForOperatorsOnly();

                // QueryFloors and QueryElevators share QueryFloorsOrElevators and the same
                // selector, and differ only in the FloorOrElevatorType passed.
                return await QueryFloorsOrElevators(request, db, session, panelId, FloorOrElevatorType.Floor, LiftCommonController.SelectFloorsOrElevators);
            }
        }

        /// <summary>
        /// Gets available timezones for elevators.
        /// </summary>
        /// <param name="request">Query request data</param>
        [HttpGet(Name = nameof(QueryFloorTimeZones))]
        public async Task<ActionResult<QueryResult<FloorTimeZone>>> QueryFloorTimeZones([FromQuery] QueryFloorTimeZones request)
        {
            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                // The session's ElevatorPanel id is passed only when the session has a panel
                // limit; otherwise null is passed as the panel id.
                return await LiftCommonController.QueryFloorTimeZones<QueryFloorTimeZones>(request, session.HasPanelLimit() ? session.Get<ElevatorPanel>()?.Id : null, db, session);
            }
        }

        /// <summary>
        /// Gets available elevators to add, to manipulate relay mappings.
        /// </summary>
        /// <param name="request">Query request data</param>
        [HttpGet(Name = nameof(QueryElevators))]
        public async Task<ActionResult<QueryResult<Elevator>>> QueryElevators([FromQuery] QueryElevators request)
        {
            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                var panelId = session.GetCurrentPanelIdForOperatorsOnly();

                return await QueryFloorsOrElevators(request, db, session, panelId, FloorOrElevatorType.Elevator, LiftCommonController.SelectFloorsOrElevators);

            }
        }
        /// <summary>
        /// Edit an existing elevator data.
        /// </summary>
        /// <param name="request">New elevator data and elevator id.</param>
        [HttpPatch(Name = nameof(UpdateElevator))]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateElevator(UpdateElevator request)
        {
            // The elevator id is required and is checked before any context is opened.
            if (request.Id == null)
                return EmApiErrorResponse(ApiErrorRes.ElevatorIdNotSent);

            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                // Same session-panel requirement as AddElevator. The bound `panel` supplies the
                // alias for the log and the id for relay linking.
                if ((await session.GetCurrentAccessOrRespond()) is not ElevatorPanel panel)
                    return EmNotFoundByIdResponse<ElevatorPanel>((int)request.Id);

                // GetElevatorById returns a wrapper whose Result holds the error response when it
                // is not OK, and that response is returned as is.
                var getElevatorResult = await LiftCommonController.GetElevatorById((int)request.Id!, db, session);

                if (!getElevatorResult.IsOk())
                    return getElevatorResult.Result!;

                Elevator elevator = getElevatorResult.Item!;

                //Check if panel domain has any license for this elevator's panel
                if (elevator.PanelId != null)
                {
                    // Only elevators with a PanelId go through the license check. Elevators
                    // without one skip it entirely.
                    var licResult = await LiftCommonController.IsLicenseControlMaintained(db, elevator.PanelId, session);

                    if (!licResult.IsOk())
                        return licResult.Result!;
                }

                // Only fields marked TextSpecified are changed, so an omitted name or flag keeps
                // its stored value.
                if (request.Name.TextSpecified)
                    elevator.Name = request.Name.Text;

                if (request.UseFloorTimeZone.TextSpecified)
                    elevator.UseFloorTimeZone = request.UseFloorTimeZone.Val;

                elevators_.LogInformation(panel.Alias, $"Updating elevator {elevator.Name} by " + session.LoggableCurrentUserName(), elevator.Name);

                // Unlike AddElevator, the request's LinkedTimezones are passed, so existing links
                // can be taken into account when linking floors.
                ActionResult linkResult = LiftCommonController.LinkFloorsAndSyncPermissions(db, hubContext, eventController, elevator, request.TimeZones, request.LinkedTimezones, out List<int>? newGroupFloorTimeZones);

                if (linkResult.IsNotSuccessfulStatusCode())
                    return linkResult;

                // Any non-null holiday group list is processed, even an empty one. A null list
                // skips the helper and leaves holiday groups untouched.
                if (request.HolidayGroups != null)
                {
                    ActionResult holidayGroupsResult = LiftCommonController.ProcessHolidayGroups(db, request.HolidayGroups, elevator);
                    if (holidayGroupsResult.IsNotSuccessfulStatusCode())
                    {
                        return holidayGroupsResult;
                    }
                }

                // This save commits the floor and holiday-group links before relay linking.
                db.SaveChanges();

                // Same derivation as in AddElevator: null when there is nothing to attach,
                // otherwise the pairs for the final panel sync.
                List<Tuple<int, int>>? sycnPerms;
                if (newGroupFloorTimeZones is not null)
                    sycnPerms = LiftCommonController.AttachFloorTimeZonesToGroupTimeZones(elevator, db, holidayGroups_, newGroupFloorTimeZones);
                else
                    sycnPerms = null;

                // Same LinkRelays call as in AddElevator, with the same error codes and delete
                // delegate.
                ActionResult linkRelaysResult = await LiftCommonController.LinkRelays(panel.Id, elevator.Id, session, db, hubContext, elevators_, mainDatabaseContextFactory, relayStatusManager, eventController, statusNotificationActionExecutor, elevatorRelayMaps_, dateTimeGetter, request.LinkedRelays, panelChangeTracker, elevators_, Lang.ElevatorLinkedRelays, (int)ApiErrorRes.LinkedRelaysRequired, (int)ApiErrorRes.LinkedRelaysOutOfRange, (int)ApiErrorRes.ElevatorRelaysAlreadyUsed, (int)ApiErrorRes.ControllerPanelCanOnlyHasOneElevator, LiftCommonController.ElevatorDelete);

                if (linkRelaysResult.IsNotSuccessfulStatusCode())
                {
                    return linkRelaysResult;
                }

                // Commits the relay changes before the panel sync, keeping the same order as
                // AddElevator.
                db.SaveChanges();

                if (sycnPerms is not null)
                    Modules.LiftCommonEngine.AddOrDeleteFloorTimeZoneAccessesToPanel(db, sycnPerms);

                return new GenericUpdateResponse();
            }
        }
        /// <summary>
        /// Opens the relays mapped with the elevator.
        /// </summary>
        /// <param name="elevatorId">Elevator id</param>
        [HttpPut(Name = nameof(ActivateRelays))]
        public async Task<ActionResult?> ActivateRelays(int elevatorId)
        {
            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                // LiftGetById only validates the elevator. Its failure result is returned, and
                // after that only elevatorId is used.
                var result = await LiftCommonController.LiftGetById(session, db, elevatorId, FloorOrElevatorType.Elevator, elevators_, panelChangeTracker);

                if (!result.IsOk())
                    return result.Result!;

                // Loads every relay map for the elevator, and an elevator with none returns
                // ElevatorHasNoLinkedRelay instead of sending anything.
                List<ElevatorRelayMap> relayMaps = db.ElevatorRelayMaps.Where(i => i.ElevatorId == elevatorId).ToList();

                if (!relayMaps.Any())
                    return EmApiErrorResponse(ApiErrorRes.ElevatorHasNoLinkedRelay);

                // All maps are sent in one SendRelayClick call, together with the session's base64
                // loggable name. Its result becomes the action result.
                return relayMap_.SendRelayClick(db, eventController, relayStatusManager, relayMaps, session, session.LoggableBase64Name());
            }
        }

        /// <summary>
        /// Assign or edit timezones to an elevator. 
        /// </summary>
        [HttpPost(Name = nameof(AssignElevatorTimeZone))]
        public async Task<ActionResult<GenericUpdateResponse>> AssignElevatorTimeZone(AssignElevatorTimeZone request)
        {
            // The elevator id is required and is checked before any context is opened.
            if (request.ElevatorId == null)
                return EmApiErrorResponse(ApiErrorRes.ElevatorIdNotSent);

            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                var result = await LiftCommonController.LiftGetById(session, db, (int)request.ElevatorId, FloorOrElevatorType.Elevator, elevators_, panelChangeTracker);

                if (!result.IsOk())
                    return result.Result!;

                Elevator elevator = result.Item!;
                // The result of AssignFloorTimeZones is not checked, so once the lookup succeeds
                // the action returns a GenericUpdateResponse.
                LiftCommonController.AssignFloorTimeZones(db, hubContext, floorTimeZoneMaps_, eventController, elevator, request.TimeZones);

                return new GenericUpdateResponse();
            }
        }

        /// <summary>
        /// Unassigns timezones from an elevator. 
        /// </summary>
        [HttpPost(Name = nameof(UnassignElevatorTimeZones))]
        public async Task<ActionResult<GenericDeleteResponse>> UnassignElevatorTimeZones(UnassignFloorTimeZones request)
        {
            if (request.ElevatorId == null)
                return EmApiErrorResponse(ApiErrorRes.ElevatorIdNotSent);

            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                var result = await LiftCommonController.LiftGetById(session, db, (int)request.ElevatorId, FloorOrElevatorType.Elevator, elevators_, panelChangeTracker);

                if (!result.IsOk())
                    return result.Result!;

                // The variable named floor holds the looked-up Elevator. The controller itself and
                // the request are passed to UnassignFloorTimeZone, whose result is returned
                // directly.
                Elevator floor = result.Item!;

                return LiftCommonController.UnassignFloorTimeZone(db, eventController, floor, this, request);
            }
        }
        /// <summary>
        /// Deletes all elevators with specified panel id
        /// </summary>
        /// <param name="panelId">Desired panel id</param>
        [HttpDelete(Name = nameof(DeleteElevatorsByPanelId))]
        [AuditTrail("Deleted elevators, panel id: {{attr:0={PanelId}}}", AuditSource.Resource, AuditAction.ElevatorDeleted)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteElevatorsByPanelId(int panelId)
        {
            using (MainDatabaseContext db = await mainDatabaseContextFactory.CreateDbContextAsync())
            using (HCCustomSession session = await PrepareSession(db))
            {
                // The panel is fetched through GetByIdWithPermission with the session. Any result
                // that is not an ElevatorPanel, including null, produces a not-found response for
                // panelId.
                var result = await db.ElevatorPanels.GetByIdWithPermission<ElevatorPanel, ElevatorPanel>(session, panelId);

                if (result is not ElevatorPanel elevatorPanel)
                    return EmNotFoundByIdResponse<ElevatorPanel>(panelId);

                // Deleting the panel's elevators is done in DeleteElevatorPanelCommon, which
                // receives the related services and stores, and its result is returned unchanged.
                return panelCommon_.DeleteElevatorPanelCommon(db, elevatorPanel, session, floors_, hubContext, eventController, realTimeStreamsController_, panelAliveChecker_, tasks_, panelChangeTracker, statusManager_, relayStatusManager);
            }
        }
    }
}
