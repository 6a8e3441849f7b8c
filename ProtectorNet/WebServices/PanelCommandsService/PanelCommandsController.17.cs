/*
 * Serves HTTP POST endpoints that send commands to access-control panels: disconnect, table
 * update, firmware update mode, emergency-alarm disengage, anti-passback reset and time query.
 * Each endpoint gets the tenant database and the admin session, then loads panels that are not
 * soft-deleted and that the session may act on under the permission the endpoint requires. Panels
 * whose model is "Engage-Gateway" are routed through the Engage link, and other panels through the
 * web server link or the byte-table director. Most endpoints then record an admin activity entry
 * against the affected panel, site, partition or customer.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.ByteTable;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Services.Base;
using ProtectorNet.TaskManager;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using static ProtectorNet.ServiceAuthRealmHelpers;
using static ProtectorNet.ServicePermissionHelpers;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Panel Commands Service", "Provides the ability to issue commands directly to a panel")]
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// Injected collaborators. In the methods below, _webLink and _engageLink deliver the
        /// commands, _byteTableDirector generates panel tables, and _panelModelManager with
        /// _panelTypeTracker support the firmware-update path.
        /// </summary>
        private readonly IByteTableDirector _byteTableDirector;
        private readonly IPanelStateManager _panelStateManager;
        private readonly IPanelTypeTracker _panelTypeTracker;
        private readonly IHubContext<NotificationHub> _realtimeContext;
        private readonly IRealtimeSessionStore _realtimeSessionStore;
        private readonly IRealtimeStatusSubscriber _realtimeStatusSubscriber;
        private readonly IWebServerLink _webLink;
        private readonly IPanelModelManager _panelModelManager;
        private readonly IEngageLink _engageLink;
        /// <summary>
        /// Five dependencies go to the base constructor and the rest are kept in the fields above.
        /// </summary>
        public PanelCommandsController(IEngageLink engageLink, IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IWebServerLink webServerLink, IHubContext<NotificationHub> realtimeContext, IByteTableDirector byteTableDirector, IPanelTypeTracker panelTypeTracker, IPanelStateManager panelStateManager, IRealtimeStatusSubscriber realtimeStatusSubscriber, IPanelModelManager panelModelManager, IRealtimeSessionStore realtimeSessionStore, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _webLink = webServerLink;
            _panelModelManager = panelModelManager;
            _realtimeContext = realtimeContext;
            _byteTableDirector = byteTableDirector;
            _panelTypeTracker = panelTypeTracker;
            _panelStateManager = panelStateManager;
            _realtimeStatusSubscriber = realtimeStatusSubscriber;
            _realtimeSessionStore = realtimeSessionStore;
            _engageLink = engageLink;
        }

        /// <summary>
        /// The route without {SiteId} leaves siteId null, so the query below takes every permitted
        /// panel in the tenant rather than one site's panels.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.DisconnectPanels)]
        [HttpPost("/api/PanelCommands/DisconnectAll")]
        [HttpPost("/api/PanelCommands/{SiteId}/DisconnectAll")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<DisconnectPanelResponse>> DisconnectAllPanels([FromRoute] int? siteId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Get the record
            var records = await db.Panels                     
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.DisconnectPanels)
                    .Include(a => a.Site)
                    .Where(a => (siteId == null || a.SiteId == siteId))
                    .ToListAsync();

            // Returning here when nothing matched also keeps records.First() below from throwing
            // on an empty list.
            if (records.Count == 0) return await ReturnValidationError(siteId, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.PanelsNotFound));


            // Each panel is routed by its model. Activity entries are created per panel inside the
            // loop, and the only write after the loop is SaveLinked against the first panel's
            // Site, which the Include above loaded.
            foreach (var record in records)
            {
                // Disconnect - Could be the Engage Gateway
                if (record.PanelModel == "Engage-Gateway") await _engageLink.DisconnectEngageGateway(session.TenantId, (uint)record.Id);
                else _webLink.DisconnectPanel(session.TenantId, session, record.PanelMacAddress);

                // Activity Log
                _adminActivityFactory.Create(db, record, ActivityType.Disconnected);
            }

            // Save Activity
            await _adminActivityFactory.SaveLinked(db, records.First().Site, ActivityType.DisconnectedAll);

            // Although several panels may have been disconnected, the response carries only the
            // MAC address of the first one in the list.
            return Ok(new DisconnectPanelResponse(records.Select(a => a.PanelMacAddress).FirstOrDefault()));
        }



        [RequiresAccessToAnyPartition(Permissions.Update_Panel)]
        [HttpPost("/api/PanelCommands/UpdateAll")]
        [HttpPost("/api/PanelCommands/{SiteId}/UpdateAll")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<UpdatePanelsResponse>> UpdateAllPanels([FromRoute] int? siteId, [FromQuery] List<int> partitionIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Build Query
            var query = db.Panels
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Update_Panel)
                    .Include(e => e.Site)
                    .Include("Partition");

            // Get Records
            List<HardwarePanel> records;
            // siteId takes precedence over partitionIds, so siteId=3 with partitionIds=[1,2]
            // filters by site only and ignores the partitions.
            if (siteId.HasValue) records = await query.Where(a => a.SiteId == siteId).ToListAsync();
            else if (partitionIds != null)
            {
                // An empty partition list falls back to the unfiltered query, giving every
                // permitted panel in the tenant.
                var query2 = partitionIds == null || partitionIds.Count <= 0 ? query : query.Where(a => partitionIds.Contains(a.PartitionId));
                records = await query2.ToListAsync();
            }
            else records = await query.ToListAsync();

            // The response lists the MAC addresses of the selected panels and is built before any
            // tables are generated.
            var response = new UpdatePanelsResponse(records.Select(a => a.PanelMacAddress));


            // Make sure we found a panel
            if (records.Count > 0)
            {
                // All selected panels are passed to the director in a single call, not one call
                // per panel.
                await _byteTableDirector.GenerateTablesForPanel(session.TenantId, true, records.ToArray());
                foreach (var record in records) _adminActivityFactory.Create(db, record, ActivityType.Updated);
            }


            // Update Locks - Engage
            IActor target = await db.Customers.SingleOrDefaultAsync(e => e.Id == session.CustomerId);
            // The activity target defaults to the customer. With a site and at least one record it
            // becomes that site. With exactly one partition id it becomes that partition: for
            // partitionIds=[5] and two matching panels, records.First().Partition is partition 5,
            // because the filter only let panels of partition 5 through.
            if (siteId.HasValue && records.Count > 0) target = records.First().Site;
            else if (partitionIds != null && partitionIds.Count == 1 && records.Count > 0) target = records.First().Partition;
            await _adminActivityFactory.SaveLinked(db, target, ActivityType.UpdatedAll);
            // Engage locks are updated for the whole tenant whatever the filters were, even when
            // no panel matched.
            await _engageLink.UpdateEngageLocks(session.TenantId);

            // Unlike DisconnectAll, an empty selection still returns 200 with an empty MAC list.
            return Ok(response);
        }


        [RequiresAccessToAnyPartition(Permissions.Update_Panel_Firmware)]
        [HttpPost("/api/PanelCommands/{MacAddress}/FirmwareUpdate")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<FirmwareUpdateModeResponse>> UpdateFirmware([FromRoute, MacAddressValidator] string macAddress)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Get the record
            var record = await db.Panels
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Update_Panel_Firmware)
                    .Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower())
                    .FirstOrDefaultAsync();
            // Both sides are lower-cased, so the MAC match ignores case. A soft-deleted panel or
            // one outside the session's permission returns NotFound just like an unknown MAC.
            if (record == null) return NotFound(macAddress);

            // Get Actual Firmware Device Type
            var panelModel = await _panelModelManager.FindPanelModel(record.PanelModel);

            // Store Panel Info
            if (record.LastKnownIPAddress != null)
                _panelTypeTracker.StorePanelInfo(panelModel.FirmwareDeviceType, record.LastKnownIPAddress.Split('/').Last().Trim(), (uint)record.Id);

            // Place the panel into Firmware Update mode
            _adminActivityFactory.Create(db, record, ActivityType.FirmwareUpdateMode);
            await db.SaveChangesAsync();
            // The command is addressed by the stored PanelMacAddress rather than the route value,
            // so the stored casing is what gets sent.
            _webLink.PlacePanelIntoFirmwareUpdateMode(session.TenantId, session, record.PanelMacAddress);

            return Ok(new FirmwareUpdateModeResponse(record.PanelMacAddress));
        }

        [RequiresAccessToAnyPartition(Permissions.DisconnectPanels)]
        [HttpPost("/api/PanelCommands/{MacAddress}/Disconnect")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<DisconnectPanelResponse>> DisconnectPanel([FromRoute, MacAddressValidator] string macAddress)
        {
            // Same lookup pattern as UpdateFirmware, filtered by the DisconnectPanels permission.
            var db = await GetDb();
            var session = await GetAdminSession();

            // Get the record
            var record = await db.Panels
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.DisconnectPanels)
                    .Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower())
                    .FirstOrDefaultAsync();
            // The Engage-Gateway check below needs PanelModel, so the record must be loaded before
            // any command is sent.
            if (record == null) return NotFound(macAddress);

            // Disconnect - Could be the Engage Gateway
            if (record.PanelModel == "Engage-Gateway") await _engageLink.DisconnectEngageGateway(session.TenantId, (uint)record.Id);
            else _webLink.DisconnectPanel(session.TenantId, session, record.PanelMacAddress);

            // Activity Log
            _adminActivityFactory.Create(db, record, ActivityType.Disconnected);
            // Here the save follows the disconnect command, so a failed save leaves the panel
            // disconnected without a logged entry.
            await db.SaveChangesAsync();

            return Ok(new DisconnectPanelResponse(record.PanelMacAddress));
        }


        /// <summary>
        /// Disengaging the emergency alarm is gated by the DisconnectPanels permission, both on the
        /// endpoint attribute and in the query filter.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.DisconnectPanels)]
        [HttpPost("/api/PanelCommands/{MacAddress}/DisengageEmergencyAlarm")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<DisengageEmergencyAlarmResponse>> DisengageEmergencyAlarm([FromRoute, MacAddressValidator] string macAddress)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Get the record
            var record = await db.Panels
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.DisconnectPanels)
                    .Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower())
                    .FirstOrDefaultAsync();
            // Unknown, soft-deleted or unpermitted MAC addresses all return NotFound before any
            // command is sent.
            if (record == null) return NotFound(macAddress);

            // Disengage Emergency Alarm
            _webLink.DisengageEmergencyAlarm(session.TenantId, session, record.PanelMacAddress);

            // Activity Log
            _adminActivityFactory.Create(db, record, ActivityType.DisengageEmergencyAlarm);
            // The DisengageEmergencyAlarm entry is saved after the command has been handed to the
            // web server link.
            await db.SaveChangesAsync();

            return Ok(new DisengageEmergencyAlarmResponse(record.PanelMacAddress));
        }


        [RequiresAccessToAnyPartition(Permissions.Update_Panel)]
        [HttpPost("/api/PanelCommands/{MacAddress}/Update")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<UpdatePanelsResponse>> UpdatePanel([FromRoute, MacAddressValidator] string macAddress)
        {
            // Site is included in the query below so the loaded panel comes with its site.
            var db = await GetDb();
            var session = await GetAdminSession();

            // Get the record
            var record = await db.Panels
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Update_Panel)
                    .Include(e => e.Site)
                    .Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower())
                    .FirstOrDefaultAsync();
            if (record == null) return NotFound(macAddress);
            var response = new UpdatePanelResponse(record.PanelMacAddress);

            // Engage gateways are refreshed through the Engage link by panel Id, and other panels
            // get their tables regenerated, one panel per call.
            if (record.PanelModel == "Engage-Gateway") 
                await _engageLink.UpdateGateway(session.TenantId, record.Id);
            else
                await _byteTableDirector.GenerateTablesForPanel(session.TenantId, true, record);

            // Activity Log
            _adminActivityFactory.Create(db, record, ActivityType.Updated);
            // The Updated entry is saved only after the gateway update or table generation has
            // completed, so an exception there means nothing is logged.
            await db.SaveChangesAsync();

            // The response carries the stored MAC address, which may differ in case from the route
            // value.
            return Ok(new UpdatePanelResponse(record.PanelMacAddress));
        }


        [RequiresAccessToAnyPartition(Permissions.DisconnectPanels)]
        [HttpPost("/api/PanelCommands/{MacAddress}/ResetAllAPB")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<ResetAllAPBResponse>> ResetAPB([FromRoute, MacAddressValidator] string macAddress)
        {
            // The database is used here only to find and authorize the panel.
            var db = await GetDb();
            var session = await GetAdminSession();

            // Get the record
            var record = await db.Panels
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.DisconnectPanels)
                    .Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower())
                    .FirstOrDefaultAsync();
            // The anti-passback reset is sent only for a panel the session may act on under
            // DisconnectPanels.
            if (record == null) return NotFound(macAddress);


            // Reset APB
            _webLink.ResetAllAPB(session.TenantId, session, record.PanelMacAddress);

            // No activity entry is created or saved for an anti-passback reset, unlike disconnect
            // or update.
            return Ok(new ResetAllAPBResponse(record.PanelMacAddress));
        }


        
        [RequiresAccessToAnyPartition(Permissions.DisconnectPanels)]
        [HttpPost("/api/PanelCommands/{MacAddress}/GetTime")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<GetTimeResponse>> GetPanelTime([FromRoute, MacAddressValidator] string macAddress)
        {
            // Same lookup and permission as ResetAPB.
            var db = await GetDb();
            var session = await GetAdminSession();

            // Get the record
            var record = await db.Panels
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.DisconnectPanels)
                    .Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower())
                    .FirstOrDefaultAsync();
            // NotFound returns before any request goes to the panel.
            if (record == null) return NotFound(macAddress);

            // Get Time
            _webLink.GetPanelTime(session.TenantId, session,record.PanelMacAddress);


            // Any result of the GetPanelTime call is not read in this method, and the response
            // carries only the MAC address, not a time value.
            return Ok(new GetTimeResponse(record.PanelMacAddress));
        }






    }
}
