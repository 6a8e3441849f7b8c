/*
 * Handles a door override request for either a whole site or a list of door ids. It gathers
 * permitted, non-deleted doors grouped by their panel's MAC address, plus linked Schlage locks. It
 * sends door commands through _webLink and lock commands through the Engage gateway when one
 * exists, adds an admin activity entry per door, then saves the database changes and echoes the
 * sent panel indexes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.SQL.Abstract;
using ProtectorNet.Engage.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelCommandsService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
[ServiceDescription("Panel Commands Service", "Provides the ability to issue commands directly to a panel")]
public partial class PanelCommandsController : SydeRo
{
    private async ValueTask<ActionResult<OverrideDoorResponse>> OverrideSchlageLocksByDoorAsync(int? siteId, OverrideDoorRequest request)
    {
        MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // Base query of door panels on non-deleted sites; both branches narrow it, and
        // soft-deleted panels are filtered out after the site filter as well.
        var panelQuery = db.Sites.FilterSoftDeleted().SelectMany(e => e.Panels).Where(e => e is DoorPanel).FilterSoftDeleted();
        Dictionary<string, List<Door>> doorsByLocationMAC;
        // Starts empty so it has a value before either branch assigns it.
        Dictionary<string, string> linked_schlage_locks = new Dictionary<string, string>();

        if (siteId != null)
        {
            // A siteId takes precedence over DoorIds; grouping by parent panel MAC runs inside the
            // query, giving each panel's permitted doors as one list.
            doorsByLocationMAC = 
                await
                    panelQuery.Where(e => e.SiteId == siteId)
                          .SelectMany(e => e.Doors)
                          .Where(e => e is Door)
                          .Select(e => (Door)e)
                          .FilterDevicesByPermission(session, Permissions.ViewDeviceStatus)
                          .FilterSoftDeleted()
                          .GroupBy(e => e.ParentPanel.PanelMacAddress)
                          .ToDictionaryAsync(e => e.Key, e => e.Select(a => a).ToList());

            // Keys join gateway serial and link id, e.g. serial "G1" with link 5 gives "G1:5"
            // mapped to 5; a repeated pair would make ToDictionaryAsync throw.
            linked_schlage_locks = await db
                .SchlageLocks
                .Where(e => e.ParentPanel.SiteId == siteId)
                .FilterDevicesByPermission(session, Permissions.ViewDeviceStatus)
                .FilterSoftDeleted()
                .ToDictionaryAsync(a => a.GatewaySerialNumber + ":" + a.LinkId, a => a.LinkId);
        }
        else if (request.DoorIds != null && request.DoorIds.Count > 0)
        {
            int[] doorIds = request.DoorIds.ToArray();
            // Include loads ParentPanel because these doors are grouped in memory after
            // ToListAsync, and the MAC address is read through that navigation.
            doorsByLocationMAC = 
                (await
                    panelQuery.SelectMany(e => e.Doors).Include(e => e.ParentPanel)
                          .Where(e => e is Door)
                          .Select(e => (Door)e)
                          .Where(e => doorIds.Contains(e.Id))
                          .FilterDevicesByPermission(session, Permissions.ViewDeviceStatus)
                          .FilterSoftDeleted()
                          .ToListAsync())
                          .GroupBy(e => ((DoorBase)e).ParentPanel.PanelMacAddress)
                          .ToDictionary(e => e.Key, e => e.Select(a => a).ToList());
            
            linked_schlage_locks = await db
                .SchlageLocks
                .Where(e => doorIds.Contains(e.Id))
                .FilterDevicesByPermission(session, Permissions.ViewDeviceStatus)
                .FilterSoftDeleted()
                .ToDictionaryAsync(a => a.GatewaySerialNumber + ":" + a.LinkId, a => a.LinkId);
        }
        else
        {
            // Reached when there is no site and the door list is null or empty, so the error names
            // both fields.
            return await this.ReturnValidationError(request, new ValidationResult(Validation.SiteOrDoorRequired, new[]{"SiteId","DoorIds"}));
        }
        
        // Rejects the request only when neither panel doors nor linked locks were found; either
        // one alone lets it proceed.
        if (doorsByLocationMAC.Count == 0 && linked_schlage_locks.Count == 0)
        {
            return await this.ReturnValidationError(request, new ValidationResult(Validation.DoorsRequired));
        }
        
        // Doors without IndexOnPanel are dropped from the command, so a panel whose doors all lack
        // one is still sent with an empty index list.
        _webLink.OverrideDoors(session.TenantId, session,
            doorsByLocationMAC.ToDictionary(e => e.Key, e => e.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel!.Value).ToList()),
            request.TimeZoneMode, request.OverrideType, request.Minutes);
        

        // Every grouped door gets an activity entry, including doors without a panel index that
        // were left out of the command.
        foreach (var item in doorsByLocationMAC)
        {
            foreach (var door in item.Value)
            {
                switch (request.OverrideType)
                {
                    case OverrideTypes.Unlock:
                        _adminActivityFactory.Create(db, door, ActivityType.DoorOverride,
                            request.TimeZoneMode.ToString());
                        break;
                    case OverrideTypes.Lock:

                        _adminActivityFactory.Create(db, door, ActivityType.DoorRemovedOverride,
                            request.TimeZoneMode.ToString());
                        break;
                    case OverrideTypes.OverrideForTime:

                        _adminActivityFactory.Create(db, door, ActivityType.DoorOverrideForTime,
                            request.TimeZoneMode.ToString(), request.Minutes.ToString());
                        break;
                    // Any other override type records nothing for this door and moves on to the
                    // next one.
                    default:
                        continue;
                }
            }
        }

        // Lock overrides are skipped when no Engage gateway is set, even though the panel door
        // overrides have already been issued.
        if (_engageLink.Gateway is not null)
            await _engageLink.Gateway.OverrideDoors(
                session.TenantId, 
                linked_schlage_locks, 
                request.OverrideType, 
                request.TimeZoneMode
            );
        
        // Activity entries created against db are written only here, after both kinds of command
        // have been sent.
        await db.SaveChangesAsync();

        // The response rebuilds the same MAC-to-index map that was passed to OverrideDoors.
        return new OkObjectResult(new OverrideDoorResponse(request.OverrideType, request.TimeZoneMode,
            doorsByLocationMAC.ToDictionary(e => e.Key,
                e => e.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel!.Value).ToList())));
    }
}
