/*
 * Exposes alarm zone endpoints behind a vendor feature flag and cookie or API-key authentication.
 * Listing walks from non-deleted alarm partitions that pass the permission filter to their zones,
 * can narrow them to a panel and one of its partitions, and pages the result by name. Renaming a
 * zone resolves the zone and its partition, writes the label to the device through a panel-type
 * command service when one exists, then stores the name and sync time.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Interfaces;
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
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService
{
    [Route("api/AlarmZones")]
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [FeatureGate(VendorFeatureFlags.RENBELIX)]
    public class AlarmZoneService : SydeRo
    {
        
        private readonly INotificationProcessor _notificationProcessor;
        private readonly IStatusTracker _statusTracker;
        /// <summary>
        /// Yields a command service for a panel type, or null for types without one.
        /// </summary>
        private readonly IAlarmFactory _alarmFactory;

        public AlarmZoneService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
            INotificationProcessor notificationProcessor, ILinkingManager linkingManager, 
            IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache,
            IStatusTracker statusTracker, IAlarmFactory alarmFactory) : base(multiTenantConfigurationManager,
            dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            
            _notificationProcessor = notificationProcessor;
            _statusTracker = statusTracker;
            _alarmFactory = alarmFactory;
        }

        /// <summary>
        /// On routes without panelId or partitionIndex these parameters bind as null, which skips
        /// the panel and partition narrowing below.
        /// </summary>
        [HttpGet("RENBELIX/Panel/{panelId}/Partitions/{partitionIndex}")]
        [HttpGet("RENBELIX/Panel/{panelId}")]
        [HttpGet("ByPrivilege/{Permission}")]
        [HttpGet]
        public async Task<ActionResult> QueryAlarmZones([FromRoute] int? panelId, [FromRoute] int? partitionIndex, [FromQuery] ZoneQueryParam request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Zones are reached only through partitions that pass the permission filter, so
            // Distinct collapses a zone that sits in several such partitions; a null
            // request.PartitionId leaves the site partition unrestricted.
            var query = db.AlarmPartitions.FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, Permissions.VIEW_REMOTE_ARM_DISARM, Permissions.REMOTE_ARM_DISARM)
                .FilterSoftDeleted()
                .Where(e => request.PartitionId == null || e.AlarmPanel.Site.PartitionId == request.PartitionId)
                .SelectMany(e => e.PartitionZones).Select(e => e.AlarmZone).Distinct().OptionalFilter(request.Filter);

            if (panelId != null)
            {
                query = query.Where(p => p.AlarmPanelId == panelId);
                if (partitionIndex != null)
                {
                    // The route gives a partition index within the panel, not an id, so the
                    // partition is looked up first; a missing one becomes a validation error
                    // rather than an empty page.
                    var partition = await db.AlarmPartitions.FilterSoftDeleted().Where(e => e.AlarmPanelId == panelId.Value && e.SystemIndex == partitionIndex.Value).FirstOrDefaultAsync();
                    if (partition == null)
                        return await ReturnValidationError("partitionIndex", new ValidationResult("Cannot find a partition that matches partition index"));
                    query = query.Where(p => p.PartitionZones.Any(z => z.AlarmPartitionId == partition.Id));
                }
            }

            // Name ascending is passed as the default ordering for the page.
            var results = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(AlarmZone.Name)));

            return Ok(results);
        }

        [HttpPut("RENBELIX/Label")]
        public async ValueTask<ActionResult> WriteZoneLabel([FromQuery] ZoneQueryParam param, [FromBody] string label)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Only the panel is permission-checked, and SingleOrDefaultAsync throws if the panel
            // holds two zones with the same SystemIndex; AlarmPanel is included because the device
            // write needs the panel and its Type.
            var zone = await db.RENBELIXAlarmPanels
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.EDIT_ALARM_ZONE_LABELS, Permissions.CONFIGURE_ALARM_PANELS)
                .FilterSoftDeleted()
                .Where(e => e.Id == param.PanelId)
                .SelectMany(e => e.AlarmZones)
                .Include(e => e.AlarmPanel)
                .Where(e => e.SystemIndex == param.ZoneIndex)
                .SingleOrDefaultAsync();

            // A missing, deleted or unpermitted panel and an unknown zone index all give the same
            // not-found on PanelId.
            if (zone == null)
                return ReturnNotFoundError(nameof(param.PanelId), param.PanelId);
            
            // The partition is looked up with the soft-delete filter, like the panel query.
            var partition = await db.AlarmPartitions.FilterSoftDeleted()
                .Where(e => e.AlarmPanelId == param.PanelId && e.SystemIndex == param.PartitionIndex)
                .FirstOrDefaultAsync();

            if (partition == null) return ReturnNotFoundError(nameof(param.PartitionIndex), param.PartitionIndex);

            // With no service for this panel type the device write is skipped, but the label is
            // still saved.
            IIxroViamandService? command = _alarmFactory.GetIxroViamand(zone.AlarmPanel.Type);

            if (command != null)
                await command.WriteZoneLabel(zone.AlarmPanel, partition, zone, label);

            zone.Name = label;
            // This runs only after the device write returns, so an exception there leaves the
            // stored name and sync time unchanged.
            zone.LastSynced = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Ok(new
            {
                ZoneIndex = param.ZoneIndex,
                Label = label
            });
        }
    }

    /// <summary>
    /// Listing reads PartitionId, Filter and the paging fields, while label writing reads PanelId,
    /// PartitionIndex and ZoneIndex.
    /// </summary>
    public class ZoneQueryParam : GenericPagedRequest<AlarmZone>
    {
        /// <summary>
        /// Compared with the site's PartitionId, not with an alarm partition id.
        /// </summary>
        public int? PartitionId { get; set; }

        /// <summary>
        /// Optional filter
        /// </summary>
        public int PanelId { get; set; }

        /// <summary>
        /// Optional partition index of the panel. If set, then the <see cref="PanelId"/> must be set.
        /// </summary>
        public uint PartitionIndex { get; set; }

        /// <summary>
        /// Matched against the zone's SystemIndex within the panel given by PanelId.
        /// </summary>
        public uint ZoneIndex { get; set; }
    }
}
