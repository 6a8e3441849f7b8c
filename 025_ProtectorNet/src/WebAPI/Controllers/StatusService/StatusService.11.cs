using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.SQL.Tables.TblWeb;
using ProtectorNet.WebServices.Error;
using ProtectorNet.WebAPI.Common.Messages;
using ProtectorNet.WebAPI.Documentation.Abstract.Attributes;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.Lang;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Notifications.MessageGenerator.LicenseMessages;
using ProtectorNet.WebServices;
using System.Threading;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    /// <summary>
    /// Both cookie and API key authentication are accepted for every endpoint here.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class StatusService : SydeRo
    {
        private readonly IPanelStateManager _panelStateManager;
        private readonly IStatusTracker _statusTracker;
        private readonly IEngageLink _engageLink;
        private readonly IHealthTracker _healthTracker;
        private readonly IVendorFeatures _vendorFeatures;

        public StatusService(IMultiTenantConfigurationManager mtConfigManager, ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator dbLocator, ProtectorNet.ACE.Server.ILinkingManager linkingManager,
            IVendorFeatures vendorFeatures, ProtectorNet.AdminActivity.IAdminActivityFactory adminActivityFactory, IPanelStateManager panelStateManager, 
            IStatusTracker statusTracker, IPrivilegeCache privilegeCache, IEngageLink engageLink, IHealthTracker healthTracker)
            : base(mtConfigManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _panelStateManager = panelStateManager;
            _statusTracker = statusTracker;
            _engageLink = engageLink;
            _healthTracker = healthTracker;
            _vendorFeatures = vendorFeatures;
        }

        /// <summary>
        /// Lists every known status state with a localized display name and localized values.
        /// </summary>
        [HttpGet("/api/Status/Definition")]
        public ActionResult<List<StatusMetadataResponse>> QueryStatusDefinition()
        {
            var states = StatusMetadataCache.GetStates();

            var response = new List<StatusMetadataResponse>();
            foreach (var state in states)
            {
                response.Add(new StatusMetadataResponse
                {
                    Id = state.Id,
                    Name = PropName.ResourceManager.GetString("Prop_" + state.Id) ?? state.Id,
                    Category = state.Category,
                    Persist = state.Persist,
                    Criticals = state.Criticals,
                    SupportedTypes = state.SupportedTypes,
                    VariableType = state.VariableType.Name,
                    Warning = state.Warning,
                    Values = state.GetLocalizedValues()
                });
            }

            return Ok(response);
        }

        /// <summary>
        /// Panel and alarm panel rows share one table and are told apart by Category.
        /// </summary>
        [HttpGet("/api/Status/Panels")]
        [HttpGet("/api/Status/Panels/BySite/{SiteId}")]
        [HttpGet("/api/Status/Panels/ByPartition/{PartitionId}")]
        public async Task<IActionResult> QueryPanelStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromQuery] StatusPagedRequest<BaseStatusRecord> request, CancellationToken ct = default(CancellationToken))
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            // A missing GroupBy becomes the enum's zero value. That value is accepted only if it
            // equals Partition or Site, because panels can only be grouped by those two.
            var groupBy = request.GroupBy.GetValueOrDefault();
            if (groupBy != StatusEntityCategory.Partition && groupBy != StatusEntityCategory.Site)
                return await ReturnValidationError(request, new ValidationResult("GroupBy must be Partition or Site"));

            // The permission filter is applied before any caller-supplied filter, so later Where
            // clauses can only narrow the set the session may see.
            var query = db.StatusDevices.FilterStatusDevicesByPermission<StatusDevice>(session, Permissions.Can_View_Status).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);

            if (request.Health != null)
            {
                // These sequences are deferred, so the tracker is read when the database query
                // runs, not at this point.
                var panelHealth = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Panel, request.Health).Select(e => e.EntityId);
                var alarmHealth = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Alarm, request.Health).Select(e => e.EntityId);

                // Critical is an inclusion test and every other status is an exclusion test, to
                // match the shape of the sets built by GetEntitiesByHealth. Panels and alarm
                // panels share this table but are tracked under separate categories, so each row
                // is checked only against the set for its own category. Rows of any other category
                // never pass either branch.
                if (request.Health == HealthStatus.Critical)
                    query = query.Where(e => (e.Category == StatusEntityCategory.Panel && panelHealth.Contains(e.Id)) ||
                                             (e.Category == StatusEntityCategory.Alarm && alarmHealth.Contains(e.Id)));
                else
                    query = query.Where(e => (e.Category == StatusEntityCategory.Panel && !panelHealth.Contains(e.Id)) ||
                                             (e.Category == StatusEntityCategory.Alarm && !alarmHealth.Contains(e.Id)));
            }

            // Online state is decided by a Connection state whose value equals the Online enum
            // name. An entity with no Connection state counts as offline, so it is kept when
            // Online is false.
            if (request.Online != null)
            {
                var panelsOnline = _statusTracker.GetEntitiesByCategory(session.TenantId, StatusEntityCategory.Panel)
                    .Where(e => e.States.TryGetValue("Connection", out State connection) && connection.Value == ConnectionStatus.Online.ToString())
                    .Select(e => e.EntityId);
                var alarmsOnline = _statusTracker.GetEntitiesByCategory(session.TenantId, StatusEntityCategory.Alarm)
                    .Where(e => e.States.TryGetValue("Connection", out State connection) && connection.Value == ConnectionStatus.Online.ToString())
                    .Select(e => e.EntityId);

                // The cast is safe here because the enclosing check has already ruled out null.
                if ((bool)request.Online)
                    query = query.Where(e => (e.Category == StatusEntityCategory.Panel && panelsOnline.Contains(e.Id)) ||
                                             (e.Category == StatusEntityCategory.Alarm && alarmsOnline.Contains(e.Id)));
                else
                    query = query.Where(e => (e.Category == StatusEntityCategory.Panel && !panelsOnline.Contains(e.Id)) ||
                                             (e.Category == StatusEntityCategory.Alarm && !alarmsOnline.Contains(e.Id)));
            }

            // When the vendor lacks the alarm panel feature, alarm rows are hidden even if
            // permission and every other filter allow them.
            if (!_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.RENBELIX))
                query = query.Where(e => e.Category != StatusEntityCategory.Alarm);

            if (!string.IsNullOrEmpty(request.Type))
                query = query.Where(e => e.Type == request.Type);

            return await PaginateStatusAsync(session, query, request, async (StatusDevice e) =>
            {
                var statusEntity = _statusTracker.Get(session.TenantId, e.Category, e.Id);

                // Alarm rows store the panel type as a number in text form, while panel rows store
                // a model code that MapPanelModel converts. A non-numeric alarm Type makes
                // int.Parse throw. An unknown number makes Enum.GetName return null.
                var entityType = e.Category switch
                {
                    StatusEntityCategory.Panel => PanelStatusEntity.MapPanelModel(e.Type).ToString(),
                    StatusEntityCategory.Alarm => Enum.GetName(typeof(AlarmPanelType), int.Parse(e.Type)),
                    _ => ""
                };

                var online = false;
                // Online state comes from a different source for each kind of device. Alarm panels
                // use the tracked Connection state. Engage gateways ask the gateway link. All
                // other panels ask the panel state manager whether they are logged in.
                if (e.Category == StatusEntityCategory.Alarm)
                {
                    if (statusEntity?.States.TryGetValue("Connection", out State connection) == true)
                        online = connection.Value == ConnectionStatus.Online.ToString();
                }
                else if (entityType == "EngageGateway")
                {
                    // The gateway is looked up by the identifier left-padded with zeros to 32
                    // characters. For example, "1A2B" becomes 28 zeros followed by "1A2B". When no
                    // gateway link exists, the device is reported offline.
                    if (_engageLink.Gateway != null)
                        online = await _engageLink.Gateway.IsGatewayConnected(session.TenantId, e.Identifier.PadLeft(32, '0'));
                }
                else
                    online = await _panelStateManager.IsLoggedIn(e.Identifier);

                return new BaseStatusRecord()
                {
                    Id = e.Id,
                    Name = e.Name,
                    Description = e.Description,
                    Category = e.Category,
                    Type = entityType,
                    StatusId = e.Identifier,
                    Health = statusEntity?.GetHealthSummary(true) ?? HealthStatus.Healthy,
                    Online = online,
                    State = statusEntity?.States.ToDictionary(c => c.Key, f => f.Value.Value),
                    ParentId = e.SiteId,
                    PartitionId = e.PartitionId
                };
            }, ct);
        }

        /// <summary>
        /// Door status has one route per optional scope, and only the route's own id is bound. The
        /// door state shown is the tracked DoorStatus value.
        /// </summary>
        [HttpGet("/api/Status/Doors")]
        [HttpGet("/api/Status/Doors/BySite/{SiteId}")]
        [HttpGet("/api/Status/Doors/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/Doors/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryDoorStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] StatusPagedRequest<DoorStatusRecord> request, CancellationToken ct = default(CancellationToken))
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            var query = db.StatusDoors.FilterStatusDevicesByPermission<StatusDoor>(session, Permissions.Can_View_Status).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.PanelId == panelId);

            if (request.Health != null)
            {
                var health = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Door, request.Health).Select(e => e.EntityId);

                if (request.Health == HealthStatus.Critical)
                    query = query.Where(e => health.Contains(e.Id));
                else
                    query = query.Where(e => !health.Contains(e.Id));
            }

            // The mapping does no awaiting, so the record is wrapped in a completed task.
            return await PaginateStatusAsync(session, query, request, e =>
            {
                return Task.FromResult(new DoorStatusRecord()
                {
                    Id = e.Id,
                    Name = e.Name,
                    Description = e.Description,
                    StatusId = e.Identifier,
                    Health = _statusTracker.Get(session.TenantId, StatusEntityCategory.Door, e.Id)?.GetHealthSummary() ?? HealthStatus.Healthy,
                    State = _statusTracker.GetState(session.TenantId, StatusEntityCategory.Door, e.Id, StatusConstants.DoorStatus.Id).Value,
                    ParentId = e.PanelId,
                    PartitionId = e.PartitionId
                });
            }, ct);
        }

        [HttpGet("/api/Status/Elevators")]
        [HttpGet("/api/Status/Elevators/BySite/{SiteId}")]
        [HttpGet("/api/Status/Elevators/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/Elevators/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryElevatorStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] StatusPagedRequest<ElevatorStatusRecord> request, CancellationToken ct = default(CancellationToken))
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            var query = db.StatusElevators.FilterStatusDevicesByPermission<StatusElevator>(session, Permissions.Can_View_Status).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.PanelId == panelId);

            if (request.Health != null)
            {
                var health = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Elevator, request.Health).Select(e => e.EntityId);

                if (request.Health == HealthStatus.Critical)
                    query = query.Where(e => health.Contains(e.Id));
                else
                    query = query.Where(e => !health.Contains(e.Id));
            }

            return await PaginateStatusAsync(session, query, request, e =>
            {
                return Task.FromResult(new ElevatorStatusRecord()
                {
                    Id = e.Id,
                    Name = e.Name,
                    Description = e.Description,
                    StatusId = e.Identifier,
                    Health = _statusTracker.Get(session.TenantId, StatusEntityCategory.Elevator, e.Id)?.GetHealthSummary() ?? HealthStatus.Healthy,
                    State = _statusTracker.GetState(session.TenantId, StatusEntityCategory.Elevator, e.Id, StatusConstants.ElevatorStatus.Id).Value,
                    ParentId = e.PanelId,
                    PartitionId = e.PartitionId
                });
            }, ct);
        }

        [HttpGet("/api/Status/Inputs")]
        [HttpGet("/api/Status/Inputs/BySite/{SiteId}")]
        [HttpGet("/api/Status/Inputs/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/Inputs/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryInputStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] InputStatusPagedRequest request, CancellationToken ct = default(CancellationToken))
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            var query = db.StatusInputs.FilterStatusDevicesByPermission<StatusInput>(session, Permissions.Can_View_Status).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.PanelId == panelId);

            if (request.Health != null)
            {
                var health = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Input, request.Health).Select(e => e.EntityId);

                if (request.Health == HealthStatus.Critical)
                    query = query.Where(e => health.Contains(e.Id));
                else
                    query = query.Where(e => !health.Contains(e.Id));
            }

            // Type matches exactly, and an empty string means no type filter.
            if (!string.IsNullOrEmpty(request.Type))
                query = query.Where(e => e.Type == request.Type);

            return await PaginateStatusAsync(session, query, request, e =>
            {
                return Task.FromResult(new InputStatusRecord()
                {
                    Id = e.Id,
                    Name = e.Name,
                    Description = e.Description,
                    StatusId = e.Identifier,
                    Health = _statusTracker.Get(session.TenantId, StatusEntityCategory.Input, e.Id)?.GetHealthSummary() ?? HealthStatus.Healthy, 
                    State = _statusTracker.GetState(session.TenantId, StatusEntityCategory.Input, e.Id, StatusConstants.InputStatus.Id).Value,
                    Type = e.Type,
                    ParentId = e.PanelId,
                    PartitionId = e.PartitionId
                });
            }, ct);
        }

        [HttpGet("/api/Status/Outputs")]
        [HttpGet("/api/Status/Outputs/BySite/{SiteId}")]
        [HttpGet("/api/Status/Outputs/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/Outputs/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryOutputStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] OutputStatusPagedRequest request, CancellationToken ct = default(CancellationToken))
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            var query = db.StatusOutputs.FilterStatusDevicesByPermission<StatusOutput>(session, Permissions.Can_View_Status).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.PanelId == panelId);

            if (request.Health != null)
            {
                var health = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Output, request.Health).Select(e => e.EntityId);

                if (request.Health == HealthStatus.Critical)
                    query = query.Where(e => health.Contains(e.Id));
                else
                    query = query.Where(e => !health.Contains(e.Id));
            }

            if (!string.IsNullOrEmpty(request.Type))
                query = query.Where(e => e.Type == request.Type);

            return await PaginateStatusAsync(session, query, request, e =>
            {
                return Task.FromResult(new OutputStatusRecord()
                {
                    Id = e.Id,
                    Name = e.Name,
                    Description = e.Description,
                    StatusId = e.Identifier,
                    Health = _statusTracker.Get(session.TenantId, StatusEntityCategory.Output, e.Id)?.GetHealthSummary() ?? HealthStatus.Healthy,
                    State = _statusTracker.GetState(session.TenantId, StatusEntityCategory.Output, e.Id, StatusConstants.OutputStatus.Id).Value,
                    Type = e.Type,
                    ParentId = e.PanelId,
                    PartitionId = e.PartitionId
                });
            }, ct);
        }

        /// <summary>
        /// Alarm partition and zone queries have no health or online filter, so request.Health is
        /// ignored here.
        /// </summary>
        [HttpGet("/api/Status/AlarmPartitions")]
        [HttpGet("/api/Status/AlarmPartitions/BySite/{SiteId}")]
        [HttpGet("/api/Status/AlarmPartitions/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/AlarmPartitions/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryAlarmPartitionStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] StatusPagedRequest<AlarmPartitionStatusRecord> request, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            var query = db.StatusAlarmPartitions.FilterStatusDevicesByPermission<StatusAlarmPartition>(session, Permissions.Can_View_Status).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.PanelId == panelId);

            return await PaginateStatusAsync(session, query, request, e =>
            {
                return Task.FromResult(new AlarmPartitionStatusRecord()
                {
                    Id = e.Id,
                    Name = e.Name,
                    Description = e.Description,
                    StatusId = e.Identifier,
                    Health = _statusTracker.Get(session.TenantId, StatusEntityCategory.AlarmPartition, e.Id)?.GetHealthSummary() ?? HealthStatus.Healthy,
                    State = _statusTracker.GetState(session.TenantId, StatusEntityCategory.AlarmPartition, e.Id, StatusConstants.AlarmPartitionState.Id).Value,
                    ParentId = e.PanelId,
                    PartitionId = e.PartitionId
                });
            }, ct);
        }

        /// <summary>
        /// Zones reuse the alarm partition record type but read the AlarmZone category and the zone
        /// state.
        /// </summary>
        [HttpGet("/api/Status/AlarmZones")]
        [HttpGet("/api/Status/AlarmZones/BySite/{SiteId}")]
        [HttpGet("/api/Status/AlarmZones/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/AlarmZones/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryAlarmZoneStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] StatusPagedRequest<AlarmPartitionStatusRecord> request, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            var query = db.StatusAlarmZones.FilterStatusDevicesByPermission<StatusAlarmZone>(session, Permissions.Can_View_Status).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.PanelId == panelId);

            return await PaginateStatusAsync(session, query, request, e =>
            {
                return Task.FromResult(new AlarmPartitionStatusRecord()
                {
                    Id = e.Id,
                    Name = e.Name,
                    Description = e.Description,
                    StatusId = e.Identifier,
                    Health = _statusTracker.Get(session.TenantId, StatusEntityCategory.AlarmZone, e.Id)?.GetHealthSummary() ?? HealthStatus.Healthy,
                    State = _statusTracker.GetState(session.TenantId, StatusEntityCategory.AlarmZone, e.Id, StatusConstants.AlarmZoneState.Id).Value,
                    ParentId = e.PanelId,
                    PartitionId = e.PartitionId
                });
            }, ct);
        }

        /// <summary>
        /// Returns the tracker entities the health filter should test against. A null status gives
        /// an empty list. Critical returns the entities whose summary is Critical. Warning and
        /// Healthy return the entities whose summary is anything other than the requested status.
        /// Callers keep members of the set for Critical and drop members of it for the other two,
        /// so all three cases select entities whose summary equals the request.
        /// </summary>
        IEnumerable<IStatusEntity> GetEntitiesByHealth(Guid tenantId, StatusEntityCategory category, HealthStatus? status)
        {
            if (status == null)
                return new List<IStatusEntity>();

            var entities = _statusTracker.GetEntitiesByCategory(tenantId, category);

            // Any other enum value yields an empty set. Callers then exclude nothing, so the
            // filter has no effect.
            return status switch
            {
                HealthStatus.Critical => entities.Where(e => e.GetHealthSummary(true) == HealthStatus.Critical),
                HealthStatus.Warning => entities.Where(e => e.GetHealthSummary(true) is HealthStatus.Critical or HealthStatus.Healthy),
                HealthStatus.Healthy => entities.Where(e => e.GetHealthSummary(true) is HealthStatus.Critical or HealthStatus.Warning),
                _ => new List<IStatusEntity>()
            };
        }

        /// <summary>
        /// Sorts and pages the query, then maps each row on the page to its record. When GroupBy is
        /// set, each record is tagged with its group. The last argument supplies the grouping query
        /// used for group information, and it is null for any grouping other than Partition or
        /// Site.
        /// </summary>
        async Task<IActionResult> PaginateStatusAsync<Q, T>(IAdminSession session, IQueryable<Q> query, StatusPagedRequest<T> request, Func<Q, Task<T>> createDevice, CancellationToken ct)
            where Q : StatusDevice
            where T : BaseStatusRecord
        {
            // Ordering is descending only when OrderedDescending is explicitly false-checked and
            // fails. A null value sorts ascending.
            bool isAsc = request.OrderedDescending == false;

            return await query.OptionalSortBy(request.SortBy, isAsc).QueryPageAsync(request, async e =>
            {
                T t = await createDevice(e);

                // Ungrouped requests skip the group lookup, which costs one call per record when
                // grouping is on.
                if (!request.GroupBy.HasValue)
                    return t;

                // Partition grouping uses the record's PartitionId. Every other grouping uses
                // ParentId, which is the site for panels and the panel for other devices.
                int groupBy = request.GroupBy.Value switch
                {
                    StatusEntityCategory.Partition => t.PartitionId,
                    _ => t.ParentId,
                };
                // Only the group name is used. The picture is discarded.
                var (name, _) = await GetGroupNameAndPicture(session, request.GroupBy.Value, groupBy);
                t.GroupByName = name;
                t.GroupById = groupBy;

                return t;
            }, request.GroupBy switch
            {
                StatusEntityCategory.Partition => db => from e in db
                                                        group e by e.PartitionId into eg
                                                        select new GroupInfo(eg.Key, ""),
                StatusEntityCategory.Site => db => from e in db
                                                   group e by e.SiteId into eg
                                                   select new GroupInfo(eg.Key, ""),
                _ => null,
            }, cancellationToken: ct);
        }
    }
}
