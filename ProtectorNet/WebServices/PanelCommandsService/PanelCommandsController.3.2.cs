/*
 * Handles HTTP commands that override relays, floors, managed and unmanaged doors, and door crisis
 * levels; query or reset a door's lock device through its panel; and start realtime status
 * subscriptions. Each override endpoint follows the same path. It gets the database context and
 * admin session, then loads the non-deleted devices the session may control. It narrows them by
 * the route site or by the ids in the body, and returns a validation error when neither is given
 * or nothing matches. It then stages one admin activity per device, sends the command through
 * _webLink, and only after that saves the staged changes. The realtime endpoint instead resolves
 * panels to MAC addresses and subscribes the caller's existing realtime connection through
 * _realtimeStatusSubscriber.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Attributes;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// Groups the target relays by their panel's MAC address, so the command carries each
        /// panel's relay indexes under that panel. A route siteId takes precedence, and any
        /// RelayIds in the body are then ignored.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Relay_Control)]
        [HttpPost("/api/PanelCommands/OverrideRelay")]
        [HttpPost("/api/PanelCommands/{SiteId}/OverrideRelay")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<OverrideRelayResponse>> OverrideRelay([FromRoute] int? siteId,
            [FromBody] OverrideRelay request)
        {
            // The context and session are awaited one after the other here, while the floor and
            // door override commands start both tasks and await them together.
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // We need to ignore relays from being overridden if they are set as something that is controlled by the panel
            int ignoreRelayOld = 15;
            // Both values are passed to WhereOutputTypeIsNot below, so relays with either output
            // type are removed before grouping, in the site branch and the id branch alike.
            int ignoreRelayNew = 255;

            // baseQuery is only composed here and runs later in one of the two branches;
            // soft-deleted sites and soft-deleted panels are both filtered out.
            IQueryable<HardwarePanel> baseQuery = db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels)
                .Include(a => a.RelayConfigurationItems)
                .ThenInclude(a => a.ParentPanel)
                .FilterSoftDeleted();

            Dictionary<string, List<PanelRelayConfiguration>> toOverride;
            if (siteId.HasValue)
            {
                // Takes every permitted, non-excluded relay on the site's panels. GroupBy runs in
                // memory after ToListAsync and reads ParentPanel.PanelMacAddress, so each
                // dictionary key is one panel. Example: relays at indexes 1 and 3 on panel X and
                // index 2 on panel Y give keys X and Y, later projected to {X: [1, 3], Y: [2]}.
                toOverride = (await baseQuery
                    .Where(a => a.SiteId == siteId.Value)
                    .SelectMany(a => a.RelayConfigurationItems)
                    .FilterDevicesByPermission(session, Db.Permissions.Relay_Control)
                    .WhereOutputTypeIsNot(ignoreRelayOld, ignoreRelayNew)
                    .ToListAsync()).GroupBy(a => a.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(a => a).ToList());
            }
            else if (request.RelayIds != null && request.RelayIds.Count > 0)
            {
                // The ids are matched against relay Id only after the permission and output-type
                // filters. An id the session may not control, or one with an excluded output type,
                // drops out without failing the request.
                int[] relayIds = request.RelayIds.ToArray();
                
                toOverride = (await (baseQuery.SelectMany(a => a.RelayConfigurationItems)
                    .FilterDevicesByPermission(session, Db.Permissions.Relay_Control)
                    .WhereOutputTypeIsNot(ignoreRelayOld, ignoreRelayNew))
                    .Where(a => relayIds.Contains(a.Id))
                    .ToListAsync()).GroupBy(a => a.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(a => a).ToList());
            }
            else
            {
                // Reached when there is no route siteId and RelayIds is null or empty. The error
                // names both members, since either one would satisfy the request.
                return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrOutputRequired, new[] { nameof(request.SiteId), nameof(request.RelayIds) }));
            }

            // An empty dictionary means the site had no eligible relays, or none of the requested
            // ids survived the filters.
            if (toOverride.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.OutputNotFound));
            
            // Iterate so we can save activity to db
            foreach (KeyValuePair<string, List<PanelRelayConfiguration>> panel in toOverride)
            {
                // Each relay gets one staged activity. An OverrideType not listed in the switch
                // stages nothing, but it is still sent to the panels below.
                foreach (PanelRelayConfiguration relay in panel.Value)
                {
                    switch (request.OverrideType)
                    {
                        case RelayOverrideType.Off:
                            _adminActivityFactory.Create(db, relay, ActivityType.OverRideRelayOff);
                            break;
                        case RelayOverrideType.On:
                            _adminActivityFactory.Create(db, relay, ActivityType.OverRideRelayOn);
                            break;
                        case RelayOverrideType.Future:
                            _adminActivityFactory.Create(db, relay, ActivityType.FutureOveride);
                            break;
                        case RelayOverrideType.Pulse:
                            _adminActivityFactory.Create(db, relay, ActivityType.PulseDoor);
                            break;
                        case RelayOverrideType.Normal:
                            _adminActivityFactory.Create(db, relay, ActivityType.OverRideRelayCleared);
                            break;
                    }
                }
            }

            // The dispatch gets, for each panel MAC, the relays' IndexOnPanel values rather than
            // their database ids. It runs before SaveChangesAsync, so if this call throws, the
            // staged activities are never saved.
            _webLink.OverrideRelays(session.TenantId, session, toOverride.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()), request.OverrideType);

            // Persists all activity rows staged in the loop above in a single save.
            await db.SaveChangesAsync();

            // The response rebuilds the same MAC-to-index mapping that was sent to the panels,
            // together with the requested override type.
            return Ok(new OverrideRelayResponse(request.OverrideType, toOverride.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList())));
        }

        /// <summary>
        /// Clears every per-input override on the chosen floors and marks them as no longer fully
        /// overridden. An activity is logged only for floors that actually had an override to
        /// clear.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Floorplan_OverrideFloor)]
        [HttpPost("/api/PanelCommands/ResumeFloor")]
        [HttpPost("/api/PanelCommands/{SiteId}/ResumeFloor")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<ResumeFloorResponse>> ResumeFloor([FromRoute] int? siteId,
            [FromBody] ResumeFloor request)
        {
            // Both tasks start before either is awaited, so they run concurrently; once WhenAll
            // completes, reading Result does not block.
            var mainDbTask = GetDb();
            var sessionTask = GetAdminSession();
            await Task.WhenAll(mainDbTask, sessionTask);
            MainDatabaseContext db = mainDbTask.Result;
            HCCustomSession session = sessionTask.Result;

            // Loads every permitted, non-deleted floor of every site with its panel and inputs.
            // The site or id narrowing happens in memory on this list, so the missing-site-and-ids
            // error comes only after this query has run.
            List<FloorLayoutV2> toOverride = await db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels).FilterSoftDeleted()
                .SelectMany(a => a.Floors).FilterSoftDeleted()
                .Include(a => a.ParentPanel)
                .FilterDevicesByPermission(session, Db.Permissions.Floorplan_OverrideFloor)
                .Include(a => a.FloorInputs)
                .ToListAsync();

            if (siteId.HasValue)
            {
                // A route siteId wins over FloorIds, which are then ignored.
                toOverride = toOverride.Where(a => a.SiteId == siteId.Value).ToList();
            }
            else if (request.FloorIds != null && request.FloorIds.Count > 0)
            {
                // Requested ids that are not in the permitted list are dropped without an error;
                // only when none remain does the request fail.
                toOverride = toOverride.Where(a => request.FloorIds.Contains(a.Id)).ToList();
            }
            else
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrOutputRequired, new[] { nameof(request.SiteId), nameof(request.FloorIds) }));
            }

            if (toOverride.Count == 0) return await ReturnValidationError(request, new ValidationResult(Validation.OutputNotFound));

            foreach (FloorLayoutV2 floor in toOverride)
            {
                // Records whether this floor had any input to clear, which decides whether an
                // activity is staged. Example: inputs with OverrideType Secure, null and Open
                // leave two inputs cleared, anyOverrides true and one OverrideFloorResume
                // activity.
                bool anyOverrides = false;
                foreach (FloorInput input in floor.FloorInputs)
                {
                    if (!input.OverrideType.HasValue) continue;
                    anyOverrides = true;
                    input.OverrideType = null;
                }

                // Reset whether or not any input was overridden, so after saving the flag matches
                // the cleared inputs.
                floor.AllInputsOverridden = false;
                if (anyOverrides)
                {
                    _adminActivityFactory.Create(db, floor, ActivityType.OverrideFloorResume);
                }
            }

            // Every floor in the list is sent, including floors that had nothing to clear.
            _webLink.ResumeFloors(session.TenantId, session, toOverride.Select(a => a.Id).ToArray());

            await db.SaveChangesAsync();

            return Ok(new ResumeFloorResponse(toOverride.Select(a => a.Id)));
        }

        /// <summary>
        /// Applies one state to every input on the chosen floors, sets the floor-level flag from
        /// that state, and stages one activity per floor.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Floorplan_OverrideFloor)]
        [HttpPost("/api/PanelCommands/OverrideFloor")]
        [HttpPost("/api/PanelCommands/{SiteId}/OverrideFloor")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<OverrideFloorResponse>> OverrideFloor([FromRoute] int? siteId,
            [FromBody] OverrideFloor request)
        {
            var mainDbTask = GetDb();
            var sessionTask = GetAdminSession();
            await Task.WhenAll(mainDbTask, sessionTask);

            MainDatabaseContext db = mainDbTask.Result;
            HCCustomSession session = sessionTask.Result;

            // Loads the same floor set as ResumeFloor, and the narrowing below is likewise done in
            // memory.
            List<FloorLayoutV2> toOverride = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                .SelectMany(a => a.Floors).FilterSoftDeleted()
                .Include(a => a.ParentPanel)
                .FilterDevicesByPermission(session, Db.Permissions.Floorplan_OverrideFloor)
                .Include(a => a.FloorInputs)
                .ToListAsync();

            if (siteId.HasValue)
            {
                toOverride = toOverride.Where(a => a.SiteId == siteId.Value).ToList();
            }
            else if (request.FloorIds != null && request.FloorIds.Count > 0)
            {
                toOverride = toOverride.Where(a => request.FloorIds.Contains(a.Id)).ToList();
            }
            else
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrOutputRequired, new[] { nameof(request.SiteId), nameof(request.FloorIds) }));
            }

            if (toOverride.Count == 0) return await ReturnValidationError(request, new ValidationResult(Validation.OutputNotFound));

            foreach (FloorLayoutV2 floor in toOverride)
            {
                foreach (FloorInput input in floor.FloorInputs)
                {
                    // Every input is overwritten, including inputs that already held a different
                    // override.
                    input.OverrideType = request.OverrideType;
                }

                // Any state other than Normal counts as fully overridden. Example: Secure gives
                // true; Normal gives false, which matches what ResumeFloor leaves behind.
                floor.AllInputsOverridden = request.OverrideType != ControlTypeEntryMonitorState.Normal;

                var activityType = ActivityType.NotSet;
                // Maps the requested state to the activity type. Alarmed is logged as
                // FloorSecureOff, Short as FloorDeEnergizedOn and Open as FloorCustom.
                switch (request.OverrideType)
                {
                    case ControlTypeEntryMonitorState.Secure:
                        activityType = ActivityType.FloorSecureOn;
                        break;
                    case ControlTypeEntryMonitorState.Alarmed:
                        activityType = ActivityType.FloorSecureOff;
                        break;
                    case ControlTypeEntryMonitorState.Energized:
                        activityType = ActivityType.FloorEnergizedOn;
                        break;
                    case ControlTypeEntryMonitorState.Short:
                        activityType = ActivityType.FloorDeEnergizedOn;
                        break;
                    case ControlTypeEntryMonitorState.Open:
                        activityType = ActivityType.FloorCustom;
                        break;
                }

                _adminActivityFactory.Create(db, floor, activityType);
            }

            // Floor database ids are sent together with the requested state; panel indexes are not
            // used for floors.
            _webLink.OverrideFloors(session.TenantId, session, toOverride.Select(a => a.Id).ToArray(), request.OverrideType);

            await db.SaveChangesAsync();

            return Ok(new OverrideFloorResponse(toOverride.Select(a => a.Id)));
        }

        /// <summary>
        /// Serves three routes with identical handling. Activities are staged and ids are returned
        /// for every matched door, but only managed doors are sent to the panels.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Door_Override)]
        [HttpPost("/api/PanelCommands/OverrideDoor")]
        [HttpPost("/api/PanelCommands/OverrideSchlageLockset")]
        [HttpPost("/api/PanelCommands/{SiteId}/OverrideDoor")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<OverrideDoorResponse>> OverrideDoor([FromRoute] int? siteId,
            [FromBody] OverrideDoor request)
        {
            var mainDbTask = GetDb();
            var sessionTask = GetAdminSession();
            await Task.WhenAll(mainDbTask, sessionTask);

            MainDatabaseContext db = mainDbTask.Result;
            HCCustomSession session = sessionTask.Result;

            // Loads all permitted, non-deleted doors with their panels; the site or id narrowing
            // is applied to this list in memory.
            List<Door> toOverride = await db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .SelectMany(a => a.Doors)
                .FilterSoftDeleted()
                .Include(a => a.ParentPanel)
                .FilterDevicesByPermission(session, Db.Permissions.Door_Override)
                .ToListAsync();

            if (siteId.HasValue)
            {
                toOverride = toOverride.Where(a => a.SiteId == siteId.Value).ToList();
            }
            else if (request.DoorIds != null && request.DoorIds.Count > 0)
            {
                toOverride = toOverride.Where(a => request.DoorIds.Contains(a.Id)).ToList();
            }
            else
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrOutputRequired, new[] { nameof(request.SiteId), nameof(request.DoorIds) }));
            }

            if (toOverride.Count == 0) return await ReturnValidationError(request, new ValidationResult(Validation.OutputNotFound));
            
            // Note: We don't want to override unmanaged lockdowns, so only managed locks are processed here. Any override
            // that includes an unmanged lock will not affect the output in db for the unmanaged.
            List<int> toProcess = toOverride.Where(a => a.DoorMode == HardwareMode.Managed).Select(a => a.Id).ToList();
           
            // Iterate so we can save activity to db
            foreach (Door door in toOverride)
            {
                // Unmanaged doors also receive an activity here, because this loop walks
                // toOverride rather than toProcess.
                switch (request.OverrideType)
                {
                    case DoorOverrideType.Off:
                        _adminActivityFactory.Create(db, door, ActivityType.Off);
                        break;
                    case DoorOverrideType.Secure:
                        _adminActivityFactory.Create(db, door, ActivityType.Secure);
                        break;
                    case DoorOverrideType.Passage:
                        _adminActivityFactory.Create(db, door, ActivityType.Passage);
                        break;
                    case DoorOverrideType.Toggle:
                        _adminActivityFactory.Create(db, door, ActivityType.Toggle);
                        break;
                    case DoorOverrideType.Normal:
                        _adminActivityFactory.Create(db, door, ActivityType.Normal);
                        break;
                    case DoorOverrideType.SecureDelayed:
                        _adminActivityFactory.Create(db, door, ActivityType.SecureDelayed);
                        break;
                }
            }

            // Only the managed door ids go out, and the activities staged above are saved after
            // this call returns.
            _webLink.OverrideDoors(session.TenantId, session, toProcess.ToArray(), request.OverrideType);

            await db.SaveChangesAsync();

            // The response lists all matched doors, managed or not, so it can differ from what was
            // dispatched.
            return Ok(new OverrideDoorResponse(toOverride.Select(a => a.Id)));
        }

        /// <summary>
        /// Counterpart of OverrideDoor that handles unmanaged doors only. The DoorMode filter runs
        /// inside the database query, so managed ids in DoorIds drop out, and a request naming only
        /// managed doors ends in OutputNotFound.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Door_Override)]
        [HttpPost("/api/PanelCommands/OverrideUnmanagedDoor")]
        [HttpPost("/api/PanelCommands/{SiteId}/OverrideUnmanagedDoor")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<OverrideDoorResponse>> OverrideUnmanagedDoor([FromRoute] int? siteId,
            [FromBody] OverrideUnmanagedDoor request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            List<Door> toOverride = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                .SelectMany(a => a.Doors).FilterSoftDeleted()
                .Include(a => a.ParentPanel)
                .FilterDevicesByPermission(session, Db.Permissions.Door_Control_UnmanagedLocks_Lockdowns)
                .Where(a => a.DoorMode == HardwareMode.Unmanaged)
                .ToListAsync();

            if (siteId.HasValue)
            {
                toOverride = toOverride.Where(a => a.SiteId == siteId.Value).ToList();
            }
            else if (request.DoorIds != null && request.DoorIds.Count > 0)
            {
                toOverride = toOverride.Where(a => request.DoorIds.Contains(a.Id)).ToList();
            }
            else
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrOutputRequired, new[] { nameof(request.SiteId), nameof(request.DoorIds) }));
            }

            if (toOverride.Count == 0) return await ReturnValidationError(request, new ValidationResult(Validation.OutputNotFound));

            // Iterate so we can save activity to db
            foreach (Door door in toOverride)
            {
                switch (request.OverrideType)
                {
                    case DoorUnmanagedOverrideType.Off:
                        // Unlike the managed path, each activity here also carries a Validation
                        // message that matches the requested action.
                        _adminActivityFactory.Create(db, door, ActivityType.OverrideUnmanagedOff, Validation.UnmanagedDoorOffRequest);
                        break;
                    case DoorUnmanagedOverrideType.Lockdown:
                        _adminActivityFactory.Create(db, door, ActivityType.OverrideUnmanagedLockdown, Validation.UnmanagedDoorLockdownRequest);
                        break;
                    case DoorUnmanagedOverrideType.Normal:
                        _adminActivityFactory.Create(db, door, ActivityType.OverrideUnmanagedNormal, Validation.UnmanagedDoorNormalRequest);
                        break;
                }
            }

            // Every matched unmanaged door is dispatched; all of them already passed the mode
            // filter in the query.
            _webLink.OverrideUnmanagedDoors(session.TenantId, session, toOverride.Select(a => a.Id).ToArray(), request.OverrideType);

            await db.SaveChangesAsync();

            return Ok(new OverrideDoorResponse(toOverride.Select(a => a.Id)));
        }
        
        /// <summary>
        /// Stores the requested lockdown level on each door, stages a matching activity, and sends
        /// the level to the panels.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Door_Control_LockdownLevel)]
        [HttpPost("/api/PanelCommands/SetCrisisLevel")]
        [HttpPost("/api/PanelCommands/{SiteId}/SetCrisisLevel")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<SetCrisisLevelOnDoorResponse>> SetCrisisLevel([FromRoute] int? siteId,
            [FromBody] SetCrisisLevelOnDoor request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Each door is loaded with its parent panel, that panel's lockset configuration and
            // the configuration's statuses.
            List<Door> doors = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                .SelectMany(a => a.Doors).FilterSoftDeleted()
                .Include(a => a.ParentPanel).ThenInclude(a => a.LocksetConfiguration).ThenInclude(a => a.StatusesConfiguration)
                .FilterDevicesByPermission(session, Db.Permissions.Door_Control_LockdownLevel)
                .ToListAsync();

            if (siteId.HasValue)
            {
                doors = doors.Where(a => a.SiteId == siteId.Value).ToList();
            }
            else if (request.DoorIds != null && request.DoorIds.Count > 0)
            {
                doors = doors.Where(a => request.DoorIds.Contains(a.Id)).ToList();
            }
            else
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrOutputRequired, new[] { nameof(request.SiteId), nameof(request.DoorIds) }));
            }

            if (doors.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.OutputNotFound));

            // iterate so we can save activity to db
            foreach (Door door in doors)
            {
                // A door with no loaded parent panel gets neither an activity nor a new level.
                if (door.ParentPanel == null) continue;

                // Each case both stages the activity and stores the level on the door, so the
                // saved level follows the request. A value outside these cases leaves that door
                // unchanged and stages nothing.
                switch (request.LockdownLevel)
                {
                    case DoorLockdownSetLevel.Level0:
                        _adminActivityFactory.Create(db, door, ActivityType.Level0);
                        door.CrisisLockdownLevel = DoorLockdownSetLevel.Level0;
                        break;
                    case DoorLockdownSetLevel.Level1:
                        _adminActivityFactory.Create(db, door, ActivityType.Level1);
                        door.CrisisLockdownLevel = DoorLockdownSetLevel.Level1;
                        break;
                    case DoorLockdownSetLevel.Level2:
                        _adminActivityFactory.Create(db, door, ActivityType.Level2);
                        door.CrisisLockdownLevel = DoorLockdownSetLevel.Level2;
                        break;
                    case DoorLockdownSetLevel.Level3:
                        _adminActivityFactory.Create(db, door, ActivityType.Level3);
                        door.CrisisLockdownLevel = DoorLockdownSetLevel.Level3;
                        break;
                    case DoorLockdownSetLevel.Normal:
                        _adminActivityFactory.Create(db, door, ActivityType.LevelOff);
                        door.CrisisLockdownLevel = DoorLockdownSetLevel.Normal;
                        break;
                }
            }

            // Sends every door id in the list along with the requested level.
            _webLink.SetCrisisLevels(session.TenantId, session, doors.Select(a => a.Id).ToArray(), request.LockdownLevel);

            await db.SaveChangesAsync();

            return Ok(new SetCrisisLevelOnDoorResponse(doors.Select(a => a.Id)));
        }

        /// <summary>
        /// Asks the panel that owns one door for that door's device version and returns the panel's
        /// reply unchanged.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Door_ViewDiagnostics)]
        [HttpPost("/api/PanelCommands/{DoorId}/AperioVersion")]
        public async Task<ActionResult<GetAperioVersionResponse>> GetAperioVersion([FromRoute] int? doorId)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // SingleOrDefaultAsync yields null when the door does not exist, is soft-deleted at
            // any level, or lies outside the session's Door_ViewDiagnostics scope. All three cases
            // produce the same error.
            Door door = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                .SelectMany(a => a.Doors).FilterSoftDeleted()
                .Include(a => a.ParentPanel)
                .FilterDevicesByPermission(session, Db.Permissions.Door_ViewDiagnostics)
                .SingleOrDefaultAsync(a => a.Id == doorId);

            if (door == null)
                return await ReturnValidationError(new ValidationResult(nameof(doorId)));

            // ParentPanel was eagerly loaded so that its MAC address can route the request to the
            // right panel.
            GetAperioVersionResponse response =
                await _webLink.GetAperioVersion(session.TenantId, session, door.Id, door.ParentPanel.PanelMacAddress);

            // A null reply from _webLink is reported as the panel not being online.
            if (response == null)
                return await ReturnValidationError(new ValidationResult(Validation.PanelWasNotOnline));

            return Ok(response);
        }

        /// <summary>
        /// Uses the same lookup and error handling as GetAperioVersion, but sends a reset request
        /// to the door's device through its panel.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Door_ViewDiagnostics)]
        [HttpPost("/api/PanelCommands/{DoorId}/ResetAperioDevice")]
        public async Task<ActionResult<ResetAperioDeviceResponse>> ResetAperioDevice([FromRoute] int? doorId)
        {
            // A missing, deleted or out-of-scope door is rejected before any request reaches a
            // panel.
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            Door door = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
                .SelectMany(a => a.Doors).FilterSoftDeleted()
                .Include(a => a.ParentPanel)
                .FilterDevicesByPermission(session, Db.Permissions.Door_ViewDiagnostics)
                .SingleOrDefaultAsync(a => a.Id == doorId);

            if (door == null)
                return await ReturnValidationError(new ValidationResult(nameof(doorId)));

            ResetAperioDeviceResponse response =
                await _webLink.ResetAperioDevice(session.TenantId, session, door.Id, door.ParentPanel.PanelMacAddress);

            // As with the version query, a null reply is treated as the panel being offline, and
            // nothing is written to the database.
            if (response == null)
                return await ReturnValidationError(new ValidationResult(Validation.PanelWasNotOnline));
         
            return Ok(response);
        }
        /// <summary>
        /// Consumption pattern: <br/>
        /// <c>(/PanelCommands/StartRealtimeStatus) "INFO|Online,Offline,11DBOrderNum,Floorplan,StandardCommand,ProcessFlow"</c> - All devices levels <br/>
        /// <c>(/PanelCommands/StartRealtimeStatus/Detailed) "DETAILED|Online,OfflineNotProcessed,OfflineFailedCRC,OfflineFailedRestart,OfflineUserRestart,ProcessFlow"</c> - All devices details <br/>
        /// <c>(/PanelCommands/StartRealtimeStatus/16FB28553B01) "INFO,16FB28553B01|Online,Offline,11DBOrderNum,Floorplan,StandardCommand,ProcessFlow"</c> - Specific device levels <br/>
        /// <c>(/PanelCommands/StartRealtimeStatus/16FB28553B01/Detailed) "DETAILED,16FB28553B01|Online,OfflineNotProcessed,OfflineFailedCRC,OfflineFailedRestart,OfflineUserRestart,ProcessFlow"</c> - Specific device details <br/>
        /// </summary>
        /// <param name="statusMode">Supports "Info" or "Detailed" to change returned status information.</param>
        /// <param name="macAddress">Subscribe to specific MacAddress:PortNumber<br/>i.e. 151EF0F3944B:10001</param>
        /// <returns><c>event CustomMessage(string message)</c>. Subscribe to the event to receive the status message. Message format - "${Mode},${ControllerMacAddress}|${DeviceStatus},${DeviceStatus},..."</returns>
        [RequiresAccessToAnyPartition(Db.Permissions.RealtimeStatus_View)]
        [HttpPost("/api/PanelCommands/StartRealtimeStatus")]
        [HttpPost("/api/PanelCommands/StartRealtimeStatus/{StatusMode}")]
        [HttpPost("/api/PanelCommands/StartRealtimeStatus/{MacAddress}/{StatusMode}")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<StartRealtimeStatusResponse>> StartRealtimeStatus([FromRoute] string statusMode, [FromRoute, MacAddressValidator]string macAddress, [FromBody] StartRealtimeStatus request)
        {
            // The session supplies the permission scope for the site query and the tenant and user
            // name for the connection lookup.
            MainDatabaseContext dbContext = await GetDb();
            HCCustomSession session = await GetAdminSession();
            
            // Subscribe list
            IQueryable<Site> sites = dbContext.Sites.FilterActorByPermission(session, Db.Permissions.RealtimeStatus_View).FilterSoftDeleted();

            // Partition narrowing applies only when the body has a non-empty PartitionIds. A null
            // body is allowed and simply skips this step.
            if (request?.PartitionIds is not null && request.PartitionIds.Any()) sites = sites.Where(e => request.PartitionIds.Contains(e.PartitionId));
            IQueryable<HardwarePanel> query = sites.SelectMany(a => a.Panels).FilterSoftDeleted();
            IEnumerable<HardwarePanel> records;
            // A route MAC takes precedence over MacAddresses in the body. With neither, every
            // panel of the permitted sites is subscribed.
            if (!string.IsNullOrEmpty(macAddress))
            {
                // mac address matches 1:1
                records = await query.Where(a=> a.PanelMacAddress.ToUpper() == macAddress.ToUpper()).ToListAsync();
            } 
            else if (request != null && request.MacAddresses != null && request.MacAddresses.Any())
            {
                // Both sides are upper-cased, so matching ignores case. Example: a body value of
                // ab12cd matches a stored AB12CD.
                var modList = request.MacAddresses.Select(a => a.ToUpper()).ToList();
                records = await query.Where(a=> modList.Contains(a.PanelMacAddress.ToUpper())).ToListAsync();
            }
            else
            {
                records = await query.ToListAsync();
            }

            // Retrieve an existing realtime connection (currently only supporting one)
            if (!_realtimeSessionStore.TryGetSession(session.TenantId, session.UserName, out IRealtimeSession realtimeSession))
                return await ReturnValidationError(request, new ValidationResult("Could not find active realtime connection to subscribe."));

            // Subscribe
            Guid id = Guid.Empty;
            // id ends up holding the value from the last connection processed. With no connections
            // it keeps its initial value, and nothing is subscribed.
            foreach (IRealtimeConnection connection in realtimeSession.Connections) // Only supports one at a time currently
            {
                // With ExistingId, the subscription is renewed under that id, and the panels
                // resolved above are not used.
                if (request != null && request.ExistingId is not null)
                {
                    id = request.ExistingId.Value;
                    _realtimeStatusSubscriber.Renew(connection, request.ExistingId.Value);
                }
                else
                {
                    // Otherwise the MAC addresses of the loaded panels are subscribed, with
                    // appendControllerMac set to true, and the subscriber returns the new id.
                    id = await _realtimeStatusSubscriber.SubscribeToPanelsAsync(connection, from e in records select e.PanelMacAddress, appendControllerMac: true);
                }
            }

            // Prepare results
            var response = new StartRealtimeStatusResponse { Id = id, StatusMode = statusMode };
            
            // statusMode is only echoed in the response and plays no part in choosing the panels.
            return Ok(response);
        }

        /// <summary>
        /// Requires the same permission as StartRealtimeStatus and answers with an empty
        /// StopRealtimeStatusResponse; it reads neither the database nor the session.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.RealtimeStatus_View)]
        [SwaggerNotDocumented]
        [HttpPost("/api/PanelCommands/StopRealtimeStatus")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<StopRealtimeStatusResponse>> Post()
        {
            return Ok(new StopRealtimeStatusResponse());
        }
    }
}
