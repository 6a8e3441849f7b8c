/*
 * Removes a controller panel by soft-deleting it and the doors, readers, elevators, inputs and
 * outputs under it, and deleting their map entries. It saves once, then clears stored byte tables,
 * cached comm objects, the live connection, partition change tracking and the status entry. The
 * other endpoints page the supported panel models, page or dismiss panels that connected without
 * being registered, and merge a panel's card mappings with its site's. Every endpoint gets the
 * admin session first and works within its tenant. Database lookups pass through
 * FilterActorByPermission and FilterSoftDeleted, so a row that fails either filter is answered as
 * not found.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.ByteTable;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Controllers.Gen1.CommServer;
using ProtectorNet.Database.SQL;
using ProtectorNet.Lang;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
        [RequiresAccessToAnyPartition(Permissions.Delete_Panels)]
        [HttpDelete("/api/Panels/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeletePanel([FromRoute] int id)
        {
            // One context is used for the whole delete, so every soft delete and the activity
            // record are tracked together and committed by the single SaveChangesAsync further
            // down.
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The panel is reached through sites, so a panel under a soft-deleted site is also
            // filtered out. If the session lacks ReadWriteAll, or the panel is deleted or unknown,
            // the result is null and the id is returned with 404.
            var result = await db.Sites.FilterSoftDeleted()
                                .SelectMany(a => a.Panels)
                                .FilterActorByPermission(session, Permissions.Delete_Panels)
                                .FilterSoftDeleted()
                                .Where(a => a.Id == id)
                                .FirstOrDefaultAsync();
            if (result == null)
                return NotFound(id);
            // Only one branch runs, chosen by the panel's subtype. A panel that matches none of
            // the three still has its inputs, outputs and itself removed below.
            if (result is DoorPanel dp)
            {
                // The lookup query did not include child collections, so they are loaded
                // explicitly here; otherwise the loops below would see nothing to delete.
                db.Entry(dp).Collection(p => p.Doors).Load();
                db.Entry(dp).Collection(p => p.Readers).Load();
                foreach (var door in dp.Doors)
                {
                    door.DoSoftDelete();
                    // Map entries are removed through the context's raw connection, outside change
                    // tracking, before the soft deletes are saved.
                    await _databaseOperations.DeleteMapObjectsByDoor(db.Database.GetDbConnection(), door.Id);
                }

                foreach (var reader in dp.Readers)
                    reader.DoSoftDelete();
            }
            else if (result is ElevatorPanel ep)
            {
                db.Entry(ep).Collection(p => p.Elevators).Load();
                db.Entry(ep).Collection(p => p.Readers).Load();

                foreach (var elevator in ep.Elevators)
                {
                    // Floors are loaded per elevator because map entries are removed per floor,
                    // not per elevator.
                    db.Entry(elevator).Collection(p => p.Floors).Load();
                    elevator.DoSoftDelete();
                    foreach (var floor in elevator.Floors)
                        await _databaseOperations.DeleteMapObjectsByFloor(db.Database.GetDbConnection(), floor.Id);
                }
                foreach (var reader in ep.Readers)               
                    reader.DoSoftDelete();
            }
            else if (result is IOPanel io)
            {
                db.Entry(io).Collection(p => p.Doors).Load();
                foreach (var door in io.Doors)
                {
                    door.DoSoftDelete();
                    await _databaseOperations.DeleteMapObjectsByDoor(db.Database.GetDbConnection(), door.Id);
                }
            }
           

            // Inputs and relays are loaded for every panel type, whichever branch ran above.
            db.Entry(result).Collection(p => p.InputConfigurationItems).Load();
            db.Entry(result).Collection(p => p.RelayConfigurationItems).Load();

            foreach (var output in result.RelayConfigurationItems)
                await _databaseOperations.DeleteMapObjectsByOutput(db.Database.GetDbConnection(), output.Id);

            foreach (var input in result.InputConfigurationItems)
                await _databaseOperations.DeleteMapObjectsByInput(db.Database.GetDbConnection(), input.Id);

            // The activity record is created on the same context, so it is saved in the same call
            // as the deletion.
            result.DoSoftDelete();
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            // Mark every active device link that points at this gateway as
            // unlinked, so the gateway no longer counts as linked.
            if (result is LocksetIntegrationGateway)
            {
                // Only links whose UnlinkedAt is still null are matched, so links that were
                // already unlinked keep their earlier timestamp.
                var staleLinks = await db.LocksetIntegrationDeviceLinks
                    .Where(l => l.LocalEntityType == "Panel"
                             && l.LocalEntityId == id
                             && l.UnlinkedAt == null)
                    .ToListAsync();
                foreach (var link in staleLinks)
                    link.UnlinkedAt = DateTime.UtcNow;
            }

            // All the cleanup after this point runs only once the delete is committed. Each step
            // is wrapped so that its failure leaves the delete in place and the response
            // unchanged.
            await db.SaveChangesAsync();
            try
            {
                // Stored tables are keyed by the panel id cast to uint.
                await _byteTableDirector.ClearStoredTables(session.TenantId, new uint[] { (uint)result.Id });
            }
            catch { }

            // Evict this panel's cached objects.
            try
            {
                // Cached entries are keyed both by id and by MAC address. The prefixes end in "::"
                // so that clearing panel 1 matches "Comm::Input::1::..." but not
                // "Comm::Input::12::...".
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{result.Id}");
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{result.PanelMacAddress}");
                _panelDataManager.ClearCacheStartingWith(session.TenantId, $"Comm::Input::{result.Id}::");
                _panelDataManager.ClearCacheStartingWith(session.TenantId, $"Comm::Relay::{result.Id}::");
                _panelDataManager.ClearCacheStartingWith(session.TenantId, $"Comm::Door::{result.Id}::");
            }
            catch { }

            // Drop the panel's live connection so it no longer attaches to
            // the deleted panel.
            try
            {
                _webLink.DisconnectPanel(session.TenantId, result.PanelMacAddress);
            }
            catch { }

            // If we just deleted the last panel on this partition, tell
            // the panel change tracker to clear the partition's changes.
            // Wrapped in try/catch so a failure here can never fail the
            // user-visible delete.
            try
            {
                // The save is already committed, so the soft-delete filter leaves out the panel
                // just deleted. If it was the partition's only panel, AnyAsync returns false.
                var anyPanelsRemaining = await db.Panels.AsNoTracking()
                    .FilterSoftDeleted()
                    .Where(a => a.PartitionId == result.PartitionId)
                    .AnyAsync();
                if (!anyPanelsRemaining)
                {
                    await _panelChangeTracker.ClearChanges(session.TenantId, result.CustomerId, result.PartitionId);
                }
            }
            catch { }

            // This step is not wrapped, so an exception here fails the request even though the
            // delete is already saved.
            _statusTracker.RemoveStatusEntity(session.TenantId, StatusEntityCategory.Panel, result.Id);

            return Ok(new GenericDeleteResponse());
        }

        [HttpGet("/api/Panels/PanelModels/{modelId?}")]
        [SwaggerNotDocumented]
        public async Task<ActionResult<IPagedResultSet<IPanelModel>>> QueryPanelModels([FromQuery] QueryPanelModels request, [FromRoute] string? modelId = null)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The models come from the manager as an in-memory collection. AsQueryable lets them
            // pass through the same paging helper as database queries.
            IQueryable<IPanelModel> query = (await _panelModelManager.GetModels()).AsQueryable();
            if (!string.IsNullOrEmpty(modelId))
            {
                // An exact match on Identifier, so an unknown modelId yields an empty page, not
                // 404.
                query = query.Where(a => a.Identifier == modelId);
            }

            return Ok(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(IPanelModel.Name))));
        }

        [RequiresAccessToAnyPartition(Permissions.View_Panels)]
        [HttpGet("/api/Panels/UnknownPanels")]
        public async Task<ActionResult<IPagedResultSet<UnknownPanel>>> Get([FromQuery] QueryUnknownPanels request)
        {
            var session = await GetAdminSession();
            // The tracker holds the panels in memory per tenant; nothing here reads the database.
            var panels = _unknownPanelTracker.GetPanels(session.TenantId);
            // When the Firmware Update Unlock is active, every invalid
            // entry is shown as addable so it can be matched to a site.
            if (_firmwareUpdateUnlock.IsActive(session.TenantId))
            {
                // Valid entries pass through unchanged and invalid ones are replaced by
                // AsAddable(p). Order is kept, and the paging below sorts the result anyway.
                panels = panels
                    .Select(p => p.Valid ? p : AsAddable(p))
                    .ToList();
            }
            IQueryable<UnknownPanel> query = panels.AsQueryable();
            // Sorted by FirstConnection ascending, so the panel that connected first is listed
            // first.
            return Ok(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(UnknownPanel.FirstConnection))));
        }

        [RequiresAccessToAnyPartition(Permissions.Delete_Panels)]
        [HttpDelete("/api/Panels/UnknownPanels/{MacAddress}")]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] DeleteUnknownPanel request)
        {
            var session = await GetAdminSession();
            // The MAC must match a tracked entry for this tenant exactly; otherwise a validation
            // error is returned instead of 404.
            var exists = _unknownPanelTracker.GetPanels(session.TenantId).FirstOrDefault(e => e.MacAddress == request.MacAddress);
            if (exists == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.InvalidPanelMAC));
            
            _unknownPanelTracker.Remove(request.MacAddress);
            return Ok(new GenericDeleteResponse());
        }


        [HttpGet("/api/Panels/{panelId}/CardMapping")]
        public async Task<ActionResult<List<CardMapping>>> QueryPanelCardMappings([FromRoute] int panelId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Sites are filtered by SiteRead and PanelRead before the panel is picked. A panel
            // that is hidden or deleted gives a validation error, unlike the 404 from DeletePanel.
            var panel = await db.Sites.FilterActorByPermission(session, Permissions.View_Sites, Permissions.View_Panels)
                               .FilterSoftDeleted()
                               .SelectMany(a => a.Panels)
                               .FilterSoftDeleted()
                               .Where(a => a.Id == panelId)
                               .FirstOrDefaultAsync();
            if (panel == null)
                return await ReturnValidationError(panelId, new ValidationResult(Validation.PanelNotFound));

            // These queries are deferred. Nothing runs until ToListAsync, so both sources are
            // fetched in one round trip.
            var panelCardMapping =
                (from panelx in db.Panels.FilterActorByPermission(session, Permissions.View_Panels).Include(e => e.CardMapping).FilterSoftDeleted()
                from card in panelx.CardMapping
                where card.PanelId == panelId
                select card);

            // The site filter uses panel.SiteId, which is taken from the panel loaded above.
            var siteCardMappings =
                from site in db.Sites.FilterActorByPermission(session, Permissions.View_Sites, Permissions.View_Panels).Include(e => e.CardMapping).FilterSoftDeleted()
                from card in site.CardMapping
                where card.SiteId == panel.SiteId
                select card;
            // Panel mappings sort with key 0 and site mappings with key 1, then by SortOrder
            // within each group. For example, a panel mapping with SortOrder 5 comes before a site
            // mapping with SortOrder 1.
            var cardMappings = await panelCardMapping.Concat(siteCardMappings).OrderBy(e => e.PanelId == panelId ? 0 : 1).ThenBy(e => e.SortOrder).ToListAsync();
            return Ok(new GenericListResponse<CardMapping>(cardMappings));
        }
    }
}
