/*
 * Exposes alarm-panel partitions over HTTP under api/AlarmPartitions, for cookie or API-key
 * callers while the AlarmPanelWebAPI feature flag is on. Each action gets the tenant database and
 * admin session from the base class, applies the permission and soft-delete filters, and then
 * narrows by route or query values. Reads return one record, a page sorted by name, or a live
 * status object taken from the status tracker rather than the database. Writes set Enable or Name,
 * stamp LastSynced with the current UTC time and save. A rename is first pushed through the
 * panel's command service when one exists for the panel type.
 */
using ProtectorNet.ACE.Server;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.AlarmService.Server.Interface;
using ProtectorNet.AlarmWebService.Server.InterfaceClasses;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Protector_Schedule_Server.Inputs;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService
{
    [Microsoft.AspNetCore.Mvc.Route("api/AlarmPartitions")]
    [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [Microsoft.FeatureManagement.Mvc.FeatureGate(ProtectorNet.CommonActors.VendorFeatureFlags.AlarmPanelWebAPI)]
    public class AlarmPartitionService : SydeRo
    {
        private readonly INotificationProcessor _notificationProcessor;
        /// <summary>
        /// Looks up live panel state by tenant, panel Id and partition index, not by the
        /// partition's database Id.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        /// <summary>
        /// Gives a command service per panel type, used here to send partition labels to the panel.
        /// </summary>
        private readonly IAlarmFactory _alarmFactory;
        public AlarmPartitionService(IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            INotificationProcessor notificationProcessor,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            ProtectorNet.Auth.Abstract.IPrivilegeCache privilegeCache,
            IStatusTracker statusTracker,
            IAlarmFactory alarmFactory)
                : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _notificationProcessor = notificationProcessor;
            _statusTracker = statusTracker;
            _alarmFactory = alarmFactory;
        }

        /// <summary>
        /// Four routes share this action. Routes without panelId or zoneIndex leave them null, so
        /// only the permission, soft-delete and optional request filters apply.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.HttpGet("RENBELIX/Panel/{panelId}/Zones/{zoneIndex}")]
        [Microsoft.AspNetCore.Mvc.HttpGet("RENBELIX/Panel/{panelId}")]
        [HttpGet("ByPrivilege/{Permission}")]
        [HttpGet]
        public async Task<ActionResult> QueryAlarmPartitions([FromRoute] int? panelId, [FromRoute] int? zoneIndex, [FromQuery] PartitionQueryParam request, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The read actions pass both the write and detail permissions to the filter, while
            // EnablePartition passes only write.
            var query = db.AlarmPartitions
                .FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, Permissions.RENBELIXAlarmPartitionWrite, Permissions.RENBELIXAlarmPartitionDetail)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);
            if (panelId.HasValue == true)
            {
                query = query.Where(p => p.AlarmPanelId == panelId.Value);
                if (zoneIndex.HasValue == true)
                {
                    // The zone is matched by its index on the same panel. Its database Id is then
                    // used against PartitionZones. For example, panel 7 with zone index 5 keeps
                    // only panel 7 partitions whose PartitionZones hold that zone's Id.
                    var zone = await db.AlarmZones.FilterSoftDeleted().FirstOrDefaultAsync(e =>
                            e.AlarmPanelId == panelId.Value &&
                            e.SystemIndex == zoneIndex.Value);

                    // An unknown or soft-deleted zone gives a validation error instead of an empty
                    // page.
                    if (zone == null)
                    {
                        return await ReturnValidationError("zoneIndex", new ValidationResult("Cannot find a zone that matches zone index"));
                    }
                    query = query.Where(p => p.PartitionZones.Any(z => z.AlarmZoneId == zone.Id));
                }
            }

            if (request.IncludeSite == true)
            {
                // The projection copies the partition's columns and navigations and adds the site
                // Id and name reached through the panel. Name is kept, so the same default Name
                // ordering still works on the projected page.
                var dtoQuery = query.Select(e => new SiteAlarmPartition
                {
                    Id = e.Id,
                    Name = e.Name,
                    SystemIndex = e.SystemIndex,
                    LastSynced = e.LastSynced,
                    Enable = e.Enable,
                    DeletedOn = e.DeletedOn,
                    AlarmPanelId = e.AlarmPanelId,
                    AlarmPanel = e.AlarmPanel,
                    PartitionZones = e.PartitionZones,
                    PartitionAccessCodes = e.PartitionAccessCodes,
                    SiteId = e.AlarmPanel.SiteId,
                    SiteName = e.AlarmPanel.Site.Name,
                });

                // Name ascending is the default ordering passed along with the request's paging
                // values.
                var pagedResponse = await DefaultPagedResponse(dtoQuery, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(AlarmPartition.Name)));

                return Ok(pagedResponse);
            }
            else
            {
                var pagedResponse = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(AlarmPartition.Name)));

                return Ok(pagedResponse);
            }
        }

        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [HttpGet("RENBELIX/{id}")]
        public async Task<ActionResult<GenericFindResponse<AlarmPartition>>> FindPartition([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // SingleOrDefaultAsync throws when more than one row matches, rather than choosing
            // one.
            var record = await db.AlarmPartitions
                .FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, Permissions.RENBELIXAlarmPartitionWrite, Permissions.RENBELIXAlarmPartitionDetail)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .SingleOrDefaultAsync(ct);

            // A record that is missing, soft-deleted or outside the session's permissions gets the
            // same 404.
            if (record == null) return ReturnNotFoundError("id", id);

            return Ok(new GenericFindResponse<AlarmPartition>(record));
        }

        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [HttpGet("Partitions/{id}")]
        public async Task<ActionResult<GenericPagedResponse<AlarmPartition>>> GetAlarmPartitions([FromRoute] int id, [FromQuery] GenericPagedRequest<AlarmPartition> request, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The route id is compared with the site's PartitionId, not the alarm partition's Id.
            // The page holds every visible alarm partition on panels whose site belongs to that
            // partition.
            var query = db.AlarmPartitions
                .FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, Permissions.RENBELIXAlarmPartitionWrite, Permissions.RENBELIXAlarmPartitionDetail)
                .FilterSoftDeleted()
                .Where(e => e.AlarmPanel.Site.PartitionId == id);

            var pagedResponse = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(AlarmPartition.Name)));

            return Ok(pagedResponse);
        }

        [HttpGet("{Id}/Status")]
        public async Task<IActionResult> QueryPartitionStatus([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var record = await db.AlarmPartitions.FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, Permissions.RENBELIXAlarmPartitionWrite, Permissions.RENBELIXAlarmPartitionDetail)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct);

            if (record == null)
                return ReturnNotFoundError(nameof(id), id);

            // The child key is SystemIndex, the partition's index on its panel. For example, a
            // record with Id 42, AlarmPanelId 7 and SystemIndex 2 is read as panel 7, child 2. The
            // as cast yields null for an entry of any other type.
            var status = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, record.AlarmPanelId, StatusEntityCategory.Partition, record.SystemIndex) as AlarmPartitionStatusEntity;

            // A missing or mistyped status entry gives the same 404 as a missing record.
            if (status == null)
                return ReturnNotFoundError(nameof(id), id);

            return Ok(status);
        }

        [HttpPut("RENBELIX/{id}/Enable")]
        public async ValueTask<ActionResult> EnablePartition([FromRoute] int id, [FromBody] bool val)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Changing Enable needs the write permission alone. No cancellation token is passed to
            // the query or the save.
            var record = await db.AlarmPartitions
                .FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, Permissions.RENBELIXAlarmPartitionWrite)
                .FilterSoftDeleted()
                .Where(p => p.Id == id)
                .SingleOrDefaultAsync();

            if (record == null)
                return ReturnNotFoundError(nameof(id), id);

            record.Enable = val;

            // LastSynced changes on every call, so the save normally reports one changed row even
            // when val equals the stored value.
            record.LastSynced = DateTime.UtcNow;
            var changeCount = await db.SaveChangesAsync();
            return Ok(new { changeCount });
        }

        [HttpPut("RENBELIX/Label")]
        public async ValueTask<ActionResult> WritePartitionLabel([FromQuery] PartitionQueryParam param, [FromBody] string label)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The lookup starts from a RENBELIX panel that passes the panel write permission and
            // the soft-delete filter. Its partitions are then matched by SystemIndex against the
            // requested partition index. The Include loads the panel that the command service
            // receives.
            var partition = await db.RENBELIXAlarmPanels
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.RENBELIXAlarmPanelWrite)
                .FilterSoftDeleted()
                .Where(e => e.Id == param.PanelId)
                .SelectMany(e => e.AlarmPartitions)
                .Include(e => e.AlarmPanel)
                .Where(e => e.SystemIndex == param.PartitionIndex)
                .FilterSoftDeleted()
                .SingleOrDefaultAsync();

            // The error names PanelId whether the panel or the partition index failed to match.
            if (partition == null)
                return ReturnNotFoundError(nameof(param.PanelId), param.PanelId);

            // With no command service for the panel type, the label is stored only in the
            // database. The panel write comes before the save, so if it throws, the stored name
            // stays unchanged.
            var command = _alarmFactory.GetIxroViamand(partition.AlarmPanel.Type);
            if (command is not null) await command.WritePartitionLabel(partition.AlarmPanel, partition, label);

            partition.Name = label;
            partition.LastSynced = DateTime.UtcNow;
            await db.SaveChangesAsync();
            // The reply echoes the requested partition index and the label, not the change count.
            return Ok(new { partitionIndex = param.PartitionIndex, label});
        }
    }
}
