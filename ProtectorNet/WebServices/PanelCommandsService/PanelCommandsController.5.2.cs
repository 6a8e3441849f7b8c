/*
 * Web API endpoints that send door, floor-relay and Schlage lock commands to hardware panels, and
 * check whether a panel or a door's reader is connected. Each door command endpoint reads the
 * session, then for each panel network type queries the requested doors through area and site
 * filters, groups them by their panel's MAC address and makes one link call per panel with the
 * doors' panel-side indexes. The same id list is checked against both UnmanagedDoors and Doors:
 * matches from the first go through DeviceControl and matches from the second through DoorControl.
 * The panel link calls are not awaited and their return values are discarded, so each command
 * endpoint returns Success = true once its queries finish. Unlock and lock also send a command to
 * each matching Schlage lock through its gateway and wait for those calls. The two check endpoints
 * load one record and return the connection state reported by the link for its network type, or
 * false when no record matches.
 */
using ProtectorNet.NCE;
using Newtonsoft.Json;
using ProtectorNet.Lang;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    /// <summary>
    /// Provides the ability to control panels directly
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ProtectorNet.ServiceDescription("Panel Commands Service", "Provides the ability to issue commands directly to a panel")]
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// Unlock the door on a panel
        /// </summary>
        /// <param name="doorIds">A list of door ids</param>
        /// <returns>Task</returns>
        [HttpPost]
        [PanelManagementRequired()]
        public async Task<PanelCommandResultModel> UnlockDoorsControlAsync([FromBody] int[] doorIds)
        {
            // The session supplies the tenant id passed to every link call below. The same session
            // object goes into every AreaFilter call in this method, always with
            // ReadWriteTypes.Write.
            var session = HCSessionService.GetSession();
            // siteId is null when the session has no selected site. It is passed to SiteFilter
            // unchanged, so all seven queries in this method are scoped by the same value.
            int? siteId = session.SelectedSite?.SiteId;
            // This is the first of six door queries, one per table and network type. Ids in
            // doorIds that match no row, or that the filters exclude, are dropped without an
            // error. GroupBy plus ToDictionaryAsync gives one entry per panel MAC. For example,
            // doors 4 and 9 on panel A and door 12 on panel B become {A: [door 4, door 9], B:
            // [door 12]}. An empty doorIds array gives an empty dictionary, and no calls are made.
            var links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one link call per panel, not one per door, so every door on a panel
            // is sent in a single command.
            foreach (var item in links)
            {
                // Doors without an IndexOnPanel are left out of the list. If none of a panel's
                // doors has an index, an empty list is still sent for that panel. The result is
                // discarded rather than awaited, so a failed or slow command does not change the
                // response.
                _ = _saltosLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.MomentaryUnlock);
            }
            // The links variable is reused for the PDK pass. The Saltos dictionary has already
            // been fully iterated, so replacing it loses nothing.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                // The PDK command set uses Unlock here, while the Saltos and DDC passes use
                // MomentaryUnlock.
                _ = _pdkLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.Unlock);
            }
            // This is the DDC pass over UnmanagedDoors. It uses the same filters and grouping as
            // the two passes above, and only the network type differs.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                // As with the other passes, only indexed doors are sent, and the outcome is not
                // observed.
                _ = _ddcLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.DDC.DeviceCommand.MomentaryUnlock);
            }
            // The same doorIds are now matched against the Doors table. If an id matches rows in
            // both tables, both receive a command: one through DeviceControl above and one through
            // DoorControl below.
            var managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DoorControl call per panel MAC for managed doors on Saltos
            // panels.
            foreach (var item in managedDoors)
            {
                // This is the managed-door counterpart of the Saltos DeviceControl call above. It
                // uses the same index filtering and the same discarded result.
                _ = _saltosLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.MomentaryUnlock);
            }
            // This is the PDK pass over managed doors. The earlier dictionary is replaced after it
            // has been iterated.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                // PDK again takes DeviceCommand.Unlock, matching the unmanaged PDK pass.
                _ = _pdkLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.Unlock);
            }
            // This is the last panel pass, DDC managed doors. After this point no further panel
            // commands are sent.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                // This call completes the six panel passes. None of them is awaited, so they may
                // still be running when the Schlage step starts.
                _ = _ddcLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.DDC.DeviceCommand.MomentaryUnlock);
            }

            //Engage locks are hooked up to a gateway. 
            //We need to consolidate the locks into groups so they
            //can be issued an unlock command from the same gateway
            var engageLocks = await _db.SchlageLocks
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => doorIds.Contains(x.Id))
                .ToDictionaryAsync(x => x.GatewaySerialNumber + ":" + x.LinkId, x => x.LinkId);
            // engageLocks maps "serial:linkId" to the LinkId, for example "GW1:7" to 7. If two
            // locks produce the same key, ToDictionaryAsync throws, and the panel commands above
            // have already been sent. Each Task.Run below yields a Task<Task>: the outer task
            // returns the gateway call's task without awaiting it.
            List<Task<Task>> allTheUnlocks = new List<Task<Task>>();
            // One gateway call is started per lock entry, and all of them are collected so they
            // can be awaited together.
            foreach (var item in engageLocks)
            {
                // Splitting the key on ':' and taking element 0 gives the text before the first
                // colon, which is the gateway serial. The LinkId comes from the dictionary value,
                // so it is not parsed back out of the key. The lock state is set with the literal
                // "momentaryUnlock".
                allTheUnlocks.Add(Task.Run(async () => _engageLink.Gateway.EdgeDeviceLockControl(session.TenantId, item.Key.Split(":")[0], item.Value, new EngageLockState()
                {
                    NextLockState = "momentaryUnlock"
                })));
            }
            // This waits for the outer tasks and then for the gateway calls they started, so a
            // failed gateway call surfaces here.
            await Task.WhenAll(await Task.WhenAll(allTheUnlocks));

            // Success is true whatever the panel passes did. Only an exception from the Schlage
            // queries or gateway calls stops this return.
            return new PanelCommandResultModel() { Success = true };
        }

        /// <summary>
        /// Lock the door on a panel
        /// </summary>
        /// <param name="doorIds">A list of door ids</param>
        /// <returns>Task</returns>
        [HttpPost]
        [PanelManagementRequired()]
        public async Task<PanelCommandResultModel> LockDoorsControlAsync([FromBody] int[] doorIds)
        {
            // This is the same session and site setup as in the unlock endpoint. Every query below
            // uses the write-filtered, site-filtered door sets.
            var session = HCSessionService.GetSession();
            // A null siteId, meaning no selected site, is passed through to SiteFilter unchanged.
            int? siteId = session.SelectedSite?.SiteId;
            // This is the Saltos unmanaged-door pass for lock, grouped per panel MAC exactly as in
            // UnmanagedDoorsControlAsync's unlock counterpart.
            var links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DeviceControl call per panel.
            foreach (var item in links)
            {
                // Lock is the one command name shared by all three network command sets in this
                // method. Only indexed doors are sent, and the result is discarded.
                _ = _saltosLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.Lock);
            }
            // This is the PDK unmanaged-door pass.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                // The returned value is not observed, so the response does not depend on the
                // panel's reply.
                _ = _pdkLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.Lock);
            }
            // This is the DDC unmanaged-door pass.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                // This is the third and last DeviceControl pass. Doors with a null IndexOnPanel
                // are skipped here as well.
                _ = _ddcLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.DDC.DeviceCommand.Lock);
            }
            // The same ids are checked against managed Doors. A door found in both tables is
            // commanded once through each path.
            var managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DoorControl call per Saltos panel MAC.
            foreach (var item in managedDoors)
            {
                // This sends the Saltos Lock command for managed doors.
                _ = _saltosLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.Lock);
            }
            // This is the PDK managed-door pass.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                // This sends the PDK Lock command for managed doors. The result is discarded.
                _ = _pdkLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.Lock);
            }
            // This is the DDC managed-door pass, the last panel query in this method.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                // After this call all panel commands have been issued without waiting for any of
                // them.
                _ = _ddcLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.DDC.DeviceCommand.Lock);
            }

            //Engage locks are hooked up to a gateway. 
            //We need to consolidate the locks into groups so they
            //can be issued an unlock command from the same gateway
            var engageLocks = await _db.SchlageLocks
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => doorIds.Contains(x.Id))
                .ToDictionaryAsync(x => x.GatewaySerialNumber + ":" + x.LinkId, x => x.LinkId);
            // This is the Schlage step, built as in the unlock endpoint. Keys are "serial:linkId",
            // and a duplicate key makes ToDictionaryAsync throw before any gateway call starts.
            List<Task<Task>> allTheUnlocks = new List<Task<Task>>();
            // One gateway call is started per lock found among doorIds.
            foreach (var item in engageLocks)
            {
                // The gateway serial is the part of the key before the first colon. Here the state
                // comes from the EngageLockState.LOCK constant, whereas the unlock endpoint uses a
                // string literal.
                allTheUnlocks.Add(Task.Run(async () => _engageLink.Gateway.EdgeDeviceLockControl(session.TenantId, item.Key.Split(":")[0], item.Value, new EngageLockState()
                {
                    NextLockState = EngageLockState.LOCK
                })));
            }
            // As in the unlock endpoint, waits for the gateway calls themselves as well.
            await Task.WhenAll(await Task.WhenAll(allTheUnlocks));

            // The endpoint returns true unless a Schlage query or gateway call throws.
            return new PanelCommandResultModel() { Success = true };
        }



        /// <summary>
        /// Immediately start a door active period if the door is in locked state
        /// </summary>
        /// <param name="doorIds">A list of door ids</param>
        /// <returns>Task</returns>
        [HttpPost()]
        [PanelManagementRequired()]
        public async Task<PanelCommandResultModel> StartDoorActivePeriodAsync([FromBody] int[] doorIds)
        {
            // The session provides the tenant id for the link calls and the scope for the
            // AreaFilter and SiteFilter calls below.
            var session = HCSessionService.GetSession();
            // siteId stays null when no site is selected and is used as is by each SiteFilter
            // call.
            int? siteId = session.SelectedSite?.SiteId;
            // This is the Saltos unmanaged-door pass for starting an active period. Doors are
            // grouped per panel MAC so each panel gets one command.
            var links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DeviceControl call per panel.
            foreach (var item in links)
            {
                // Each network's command set has its own StartActivePeriod value, so each pass
                // names its own enum. Unindexed doors are skipped.
                _ = _saltosLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.StartActivePeriod);
            }
            // This is the PDK unmanaged-door pass.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                // The result is discarded, and the endpoint does not learn whether the period
                // started.
                _ = _pdkLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.StartActivePeriod);
            }
            // This is the DDC unmanaged-door pass.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                // This is the last DeviceControl pass in this endpoint.
                _ = _ddcLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.DDC.DeviceCommand.StartActivePeriod);
            }
            // Managed Doors are now matched with the same id list, covering both tables for every
            // network type.
            var managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DoorControl call per Saltos panel MAC.
            foreach (var item in managedDoors)
            {
                // This sends the Saltos StartActivePeriod command for managed doors.
                _ = _saltosLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.StartActivePeriod);
            }
            // This is the PDK managed-door pass.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                // The PDK command is sent, and its return value is discarded.
                _ = _pdkLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.StartActivePeriod);
            }
            // This is the DDC managed-door pass.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                // This is the final DoorControl call. Unlike unlock and lock, this endpoint has no
                // Schlage step.
                _ = _ddcLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.DDC.DeviceCommand.StartActivePeriod);
            }
            //Since Schlage Locks cannot be added to Doors we don't need to check them here

            return new PanelCommandResultModel() { Success = true };
        }

        /// <summary>
        /// Cancel the current door active period if the door is in locked state. The door will remain locked.
        /// </summary>
        /// <param name="doorIds">A list of door ids</param>
        /// <returns>Task</returns>
        [HttpPost()]
        [PanelManagementRequired()]
        public async Task<PanelCommandResultModel> CancelDoorActivePeriodAsync([FromBody] int[] doorIds)
        {
            // The session supplies the tenant id and the filter scope, as in the other door
            // endpoints.
            var session = HCSessionService.GetSession();
            // A null siteId is passed through unchanged to every SiteFilter call here.
            int? siteId = session.SelectedSite?.SiteId;
            // This is the Saltos unmanaged-door pass for cancelling the active period, grouped per
            // panel MAC.
            var links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DeviceControl call per panel.
            foreach (var item in links)
            {
                // CancelActivePeriod is sent only for doors that have a panel index.
                _ = _saltosLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.CancelActivePeriod);
            }
            // This is the PDK unmanaged-door pass.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                // The returned value is discarded, so cancellation failures are not reported.
                _ = _pdkLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.CancelActivePeriod);
            }
            // This is the DDC unmanaged-door pass.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                // This is the last DeviceControl call of this endpoint.
                _ = _ddcLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.DDC.DeviceCommand.CancelActivePeriod);
            }
            // The same ids are checked against managed Doors, so a door in either table is
            // covered.
            var managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DoorControl call per Saltos panel.
            foreach (var item in managedDoors)
            {
                // This sends the Saltos CancelActivePeriod command for managed doors.
                _ = _saltosLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.CancelActivePeriod);
            }
            // This is the PDK managed-door pass.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                // The PDK cancel command is sent, and its result is discarded.
                _ = _pdkLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.CancelActivePeriod);
            }
            // This is the DDC managed-door pass.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                // This is the final panel call. As with starting a period, no Schlage command is
                // sent.
                _ = _ddcLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.DDC.DeviceCommand.CancelActivePeriod);
            }
            //Since Schlage Locks cannot be added to Doors we don't need to check them here

            return new PanelCommandResultModel() { Success = true };
        }

        /// <summary>
        /// Switch on the floor relays on a panel
        /// </summary>
        /// <param name="floorsIds">A list of floor ids</param>
        /// <returns>Task</returns>
        [HttpPost()]
        [PanelManagementRequired()]
        public async Task<PanelCommandResultModel> SwitchOnFloorAsync([FromBody] int[] floorsIds)
        {
            // The tenant id and the filter scope come from the session.
            var session = HCSessionService.GetSession();
            // siteId is null when no site is selected. Both floor queries use the same value.
            int? siteId = session.SelectedSite?.SiteId;
            // A floor reaches its panel through Parent.ParentPanel, and grouping uses that panel's
            // MAC. Only Saltos and DDC panels are queried here, so floors on panels of any other
            // network type get no command.
            var floorsLinks = await _db.Floors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.Parent.ParentPanel.NetworkType == NetworkType.Saltos && floorsIds.Contains(x.Id))
                .GroupBy(x => x.Parent.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one SetFloorSwitch call per panel, carrying all requested floors on
            // that panel.
            foreach (var item in floorsLinks)
            {
                // Each relay number is (ExpanderIndex - 1) * 8 + RelayIndex, with eight relay
                // slots per expander and ExpanderIndex counted from 1. For example, expander 1
                // relay 3 gives 3, and expander 3 relay 2 gives 18. Floors have no IndexOnPanel
                // filter, and every matched floor is sent.
                _ = _saltosLink.SetFloorSwitch(session.TenantId, item.Key, item.Value.Select(x => (x.ExpanderIndex - 1) * 8 + x.RelayIndex).ToList());
            }
            // This is the DDC floor pass. It uses the same filters and grouping and replaces the
            // Saltos dictionary after it has been iterated.
            floorsLinks = await _db.Floors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.Parent.ParentPanel.NetworkType == NetworkType.DDC && floorsIds.Contains(x.Id))
                .GroupBy(x => x.Parent.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in floorsLinks)
            {
                // The same relay numbering is used for DDC. The result is discarded, so the
                // response stays true.
                _ = _ddcLink.SetFloorSwitch(session.TenantId, item.Key, item.Value.Select(x => (x.ExpanderIndex - 1) * 8 + x.RelayIndex).ToList());
            }
            // The endpoint returns true once both floor queries have run, whatever the panels did.
            return new PanelCommandResultModel() { Success = true };
        }

        /// <summary>
        /// Switch off the floor relays on a panel
        /// </summary>
        /// <param name="floorsIds">A list of floor ids</param>
        /// <returns>Task</returns>
        [HttpPost()]
        [PanelManagementRequired()]
        public async Task<PanelCommandResultModel> SwitchOffFloorAsync([FromBody] int[] floorsIds)
        {
            // The session provides the tenant and the filter scope for the two floor queries.
            var session = HCSessionService.GetSession();
            // A null siteId means no site is selected, and it is passed through to SiteFilter.
            int? siteId = session.SelectedSite?.SiteId;
            // This is the Saltos floor pass, grouped by the owning panel's MAC through
            // Parent.ParentPanel. As in SwitchOnFloorAsync, there is no PDK pass.
            var floorsLinks = await _db.Floors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.Parent.ParentPanel.NetworkType == NetworkType.Saltos && floorsIds.Contains(x.Id))
                .GroupBy(x => x.Parent.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one call per panel.
            foreach (var item in floorsLinks)
            {
                // This endpoint calls ToggleFloorSwitch, not SetFloorSwitch, with the same relay
                // numbering. For example, expander 2 relay 5 gives 13.
                _ = _saltosLink.ToggleFloorSwitch(session.TenantId, item.Key, item.Value.Select(x => (x.ExpanderIndex - 1) * 8 + x.RelayIndex).ToList());
            }
            // This is the DDC floor pass.
            floorsLinks = await _db.Floors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.Parent.ParentPanel.NetworkType == NetworkType.DDC && floorsIds.Contains(x.Id))
                .GroupBy(x => x.Parent.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in floorsLinks)
            {
                // ToggleFloorSwitch is called on the DDC link with the same computed relay
                // numbers, and the result is discarded.
                _ = _ddcLink.ToggleFloorSwitch(session.TenantId, item.Key, item.Value.Select(x => (x.ExpanderIndex - 1) * 8 + x.RelayIndex).ToList());
            }
            // The endpoint returns true after both passes.
            return new PanelCommandResultModel() { Success = true };
        }

        /// <summary>
        /// Put the door into overridden state. That is the door is unlocked until an operator decides to go back to normal state.
        /// </summary>
        /// <param name="doorIds">A list of door ids</param>
        /// <returns>Task</returns>
        [HttpPost]
        [PanelManagementRequired()]
        public async Task<PanelCommandResultModel> OverrideUnlockDoorsControlAsync([FromBody] int[] doorIds)
        {
            // The session supplies the tenant id and the scope for every query in this override
            // endpoint.
            var session = HCSessionService.GetSession();
            // siteId is null when no site is selected, and SiteFilter receives it unchanged.
            int? siteId = session.SelectedSite?.SiteId;
            // This is the Saltos unmanaged-door pass for the override unlock, grouped per panel
            // MAC.
            var links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DeviceControl call per panel.
            foreach (var item in links)
            {
                // OverrideUnlock is sent only for doors with a panel index, and the result is
                // discarded.
                _ = _saltosLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.OverrideUnlock);
            }
            // This is the PDK unmanaged-door pass.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                // The PDK OverrideUnlock command is sent without observing the outcome.
                _ = _pdkLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.OverrideUnlock);
            }
            // This pass selects DDC-network unmanaged doors, using the same filters and grouping
            // as above.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                _ = _pdkLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.OverrideUnlock);
            }
            // Managed Doors are matched with the same ids, so override reaches doors in either
            // table.
            var managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DoorControl call per Saltos panel.
            foreach (var item in managedDoors)
            {
                // This sends the Saltos OverrideUnlock command for managed doors.
                _ = _saltosLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.OverrideUnlock);
            }
            // This is the PDK managed-door pass.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                // The PDK OverrideUnlock command is sent for managed doors, and its return value
                // is discarded.
                _ = _pdkLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.OverrideUnlock);
            }
            // This pass selects DDC-network managed doors.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                _ = _pdkLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.OverrideUnlock);
            }
            //We do not need to do a Schlage Lock check since it is not applicable to Schlage Locks (that is, they cannot be forced to do anything other than unlock)
            return new PanelCommandResultModel() { Success = true };
        }

        /// <summary>
        /// Put the door into overridden state. That is the door is locked until an operator decides to go back to normal state.
        /// </summary>
        /// <param name="doorIds">A list of door ids</param>
        /// <returns>Task</returns>
        [HttpPost]
        [PanelManagementRequired()]
        public async Task<PanelCommandResultModel> OverrideLockDoorsControlAsync([FromBody] int[] doorIds)
        {
            // The session supplies the tenant id and the scope for the override lock queries.
            var session = HCSessionService.GetSession();
            // A null siteId, meaning no selected site, is passed through to each SiteFilter call.
            int? siteId = session.SelectedSite?.SiteId;
            // This is the Saltos unmanaged-door pass for the override lock, grouped per panel MAC.
            var links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DeviceControl call per panel.
            foreach (var item in links)
            {
                // OverrideLock is sent for indexed doors only, and the result is not observed.
                _ = _saltosLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.OverrideLock);
            }
            // This is the PDK unmanaged-door pass.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                // The PDK OverrideLock command is sent, and its return value is discarded.
                _ = _pdkLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.OverrideLock);
            }
            // This pass selects DDC-network unmanaged doors.
            links = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in links)
            {
                _ = _pdkLink.DeviceControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.OverrideLock);
            }
            // The same ids are checked against managed Doors.
            var managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.Saltos && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            // The loop makes one DoorControl call per Saltos panel MAC.
            foreach (var item in managedDoors)
            {
                // This sends the Saltos OverrideLock command for managed doors.
                _ = _saltosLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.Saltos.DeviceCommand.OverrideLock);
            }
            // This is the PDK managed-door pass.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.PDK && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                // The PDK OverrideLock command is sent for managed doors without waiting for it.
                _ = _pdkLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.OverrideLock);
            }
            // This pass selects DDC-network managed doors.
            managedDoors = await _db.Doors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(siteId)
                .Where(x => x.ParentPanel.NetworkType == NetworkType.DDC && doorIds.Contains(x.Id))
                .GroupBy(x => x.ParentPanel.PanelMacAddress)
                .ToDictionaryAsync(x => x.Key, x => x.Select(x => x).ToList());
            foreach (var item in managedDoors)
            {
                _ = _pdkLink.DoorControl(session.TenantId, item.Key, item.Value.Where(x => x.IndexOnPanel.HasValue).Select(x => x.IndexOnPanel.Value).ToList(), ProtectorNet.PDK.DeviceCommand.OverrideLock);
            }
            //We do not need to do a Schlage Lock check since it is not applicable to Schlage Locks (that is, they cannot be forced to do anything other than unlock)
            return new PanelCommandResultModel() { Success = true };
        }

        /// <summary>
        /// Check if a panel is actually connected
        /// </summary>
        /// <param name="panelId">A panel id</param>
        /// <returns>Task</returns>
        [HttpGet]
        [PanelManagementRequired()]
        public async Task<PanelCommandResultModel> CheckPanelIsActuallyConnectedAsync([FromQuery] int panelId)
        {
            // The session gives the tenant id for the link call and the scope for the panel
            // lookup.
            var session = HCSessionService.GetSession();
            // This overload of SiteFilter takes the SelectedSite object itself rather than its id.
            // The panel must also pass the write-area filter to be found.
            var panel = await _db.HardwarePanels
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(session.SelectedSite)
                .Where(x => x.Id == panelId)
                .FirstOrDefaultAsync();
            // An unknown id, or a panel excluded by the filters, gives Success = false rather than
            // an error.
            if (panel == null)
            {
                return new PanelCommandResultModel() { Success = false };
            }
            // The network type chooses which link is asked. Unlike the command endpoints, this
            // result is awaited, so Success reflects the link's answer.
            switch (panel.NetworkType)
            {
                case NetworkType.Saltos:
                    {
                        // For a Saltos panel, the Saltos link is asked with the panel MAC.
                        return new PanelCommandResultModel() { Success = await _saltosLink.IsPanelConnected(session.TenantId, panel.PanelMacAddress) };
                    }
                case NetworkType.PDK:
                    {
                        // For a PDK panel, the PDK link is asked with the panel MAC.
                        return new PanelCommandResultModel() { Success = await _pdkLink.IsPanelConnected(session.TenantId, panel.PanelMacAddress) };
                    }
                case NetworkType.DDC:
                    {
                        return new PanelCommandResultModel() { Success = await _pdkLink.IsPanelConnected(session.TenantId, panel.PanelMacAddress) };
                    }
            }
            // Any network type other than the three cases reports false.
            return new PanelCommandResultModel() { Success = false };
        }

        /// <summary>
        /// Check if a reader head is actually connected
        /// </summary>
        /// <param name="doorId">A door id</param>
        /// <returns>Task</returns>
        [HttpGet]
        [PanelManagementRequired()]
        public async Task<PanelCommandResultModel> CheckReaderHeadIsActuallyConnectedAsync([FromQuery] int doorId)
        {
            // The session supplies the tenant and the filter scope for the door lookup.
            var session = HCSessionService.GetSession();
            // Only UnmanagedDoors is searched here, so an id that exists only in Doors is reported
            // as not connected.
            var door = await _db.UnmanagedDoors
                .AreaFilter(_db, ReadWriteTypes.Write, session)
                .SiteFilter(session.SelectedSite)
                .Where(x => x.Id == doorId)
                .FirstOrDefaultAsync();
            // A missing door, or one without an IndexOnPanel, returns false before any link call,
            // because the link call needs that index.
            if (door == null || !door.IndexOnPanel.HasValue)
            {
                return new PanelCommandResultModel() { Success = false };
            }
            // The door's parent panel decides which link is asked, and that panel's MAC plus the
            // door's index identify the reader.
            switch (door.ParentPanel.NetworkType)
            {
                case NetworkType.Saltos:
                    {
                        // For a Saltos panel, the Saltos link reports whether the door controller
                        // at that index is connected.
                        return new PanelCommandResultModel() { Success = await _saltosLink.IsDoorControllerConnected(session.TenantId, door.ParentPanel.PanelMacAddress, door.IndexOnPanel.Value) };
                    }
                case NetworkType.PDK:
                    {
                        // For a PDK panel, the PDK link is asked with the same MAC and index.
                        return new PanelCommandResultModel() { Success = await _pdkLink.IsDoorControllerConnected(session.TenantId, door.ParentPanel.PanelMacAddress, door.IndexOnPanel.Value) };
                    }
                case NetworkType.DDC:
                    {
                        // For a DDC panel, the DDC link is asked with the same MAC and index.
                        return new PanelCommandResultModel() { Success = await _ddcLink.IsDoorControllerConnected(session.TenantId, door.ParentPanel.PanelMacAddress, door.IndexOnPanel.Value) };
                    }
            }
            // Any other network type reports false.
            return new PanelCommandResultModel() { Success = false };
        }


    }
}
