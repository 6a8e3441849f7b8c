/*
 * Overrides unmanaged doors on IO panels. Doors are chosen either by site or by an explicit list
 * of door ids, and only doors the admin may override are kept. The doors are grouped by their
 * parent panel's MAC address, and each panel's door indexes are sent through _webLink in one call.
 * The method then records an admin activity for each door, saves them in a single
 * SaveChangesAsync, and returns the same per-panel index map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebApi.Common;


namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        public async Task<ActionResult<OverrideDoorResponse>> OverrideUnmanagedDoor([ModelBinder(typeof(CustomJsonModelBinder))] Int32? siteId, OverrideUnmanagedDoor request)
        {
            using var db = await GetDb();
            using var admin = await GetAdminSession();

            // Doors and their ParentPanel are eager-loaded because grouping by PanelMacAddress
            // happens in memory after ToListAsync, so it needs each door's parent panel already
            // present.
            var panelsQ = db.Sites.FilterSoftDeleted().SelectMany(a=>a.Panels).Include(a => a.Doors).ThenInclude(a => a.ParentPanel).FilterSoftDeleted();

            Dictionary<string, List<UnmanagedDoor>> result;

            // A siteId takes precedence: when it is present, request.DoorIds is ignored entirely.
            if (siteId != null)
            {
                // The result is keyed by panel MAC. For example, permitted doors 1 and 2 on panel
                // A and door 3 on panel B give {A: [1, 2], B: [3]}.
                result = (await panelsQ.Where(a => a.SiteId == siteId)
                                       .Where(t => t is IOPanel)
                                       .Select(a => (IOPanel)a)
                                       .Is<IOPanel>()
                                       .PRS<IOPanel>()
                                       .SelectMany(a => a.Doors)
                                       .Where(t => t is UnmanagedDoor)
                                       .Select(a => (UnmanagedDoor)a)
                                       .FilterDevicesByPermission<UnmanagedDoor, HardwarePanel>(admin, Permissions.DoorOverride)
                                       .FilterSoftDeleted()
                                       .ToListAsync()
                         ).GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else if (request.DoorIds != null && request.DoorIds.Count > 0)
            {
                // Ids that match no permitted, non-deleted unmanaged door are dropped without an
                // error.
                var doorIds = request.DoorIds.ToArray();

                result = (await panelsQ.Where(t => t is IOPanel)
                                       .Select(a => (IOPanel)a)
                                       .Is<IOPanel>()
                                       .PRS<IOPanel>()
                                       .SelectMany(a => a.Doors)
                                       .Where(t => t is UnmanagedDoor)
                                       .Select(a => (UnmanagedDoor)a)
                                       .FilterDevicesByPermission<UnmanagedDoor, HardwarePanel>(admin, Permissions.DoorOverride)
                                       .Where(a => doorIds.Contains(a.Id))
                                       .FilterSoftDeleted()
                                       .ToListAsync()
                         ).GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Lang.Validation.SiteOrDoorRequired, new[] { "SiteId", nameof(request.DoorIds) }));

            // This is reached when filtering leaves nothing, for example when every requested id
            // is denied or deleted. No command is sent in that case.
            if (result.Count == 0)
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Lang.Validation.DoorsRequired));

            var updated = new Dictionary<string, List<int>>();
            foreach (var panelMac in result.Keys)
            {
                // Doors without an IndexOnPanel are left out of the command. A panel whose doors
                // all lack an index still gets an entry with an empty list. Those doors still
                // receive activity records below, because that loop walks result, not updated.
                updated.Add(panelMac, result[panelMac].Where(a => a.IndexOnPanel.HasValue).Select(a => a.IndexOnPanel.Value).ToList());
            }

            // The command is dispatched before activities are created and saved, so a failure in
            // SaveChangesAsync does not undo the override.
            _webLink.OverrideUnmanagedDoors(admin.TenantId, admin, updated, request.TimeZoneMode, request.OverrideType, request.Minutes);

            foreach (var deviceGroup in result)
            {
                foreach (var device in deviceGroup.Value)
                {
                    // Any OverrideType not listed here produces no activity record.
                    switch (request.OverrideType)
                    {
                        case OverrideTypes.LockdownArea:
                            {
                                _adminActivityFactory.Create(db, device, ActivityType.LockedDoor, request.TimeZoneMode.ToString());
                                break;
                            }
                        case OverrideTypes.RevertArea:
                            {
                                _adminActivityFactory.Create(db, device, ActivityType.UnlockedDoor, request.TimeZoneMode.ToString());
                                break;
                            }
                        case OverrideTypes.TempHeld:
                            {
                                // Only the temporary hold logs the duration in minutes.
                                _adminActivityFactory.Create(db, device, ActivityType.TempLockedDoor, request.TimeZoneMode.ToString(), request.Minutes.ToString());
                                break;
                            }
                    }
                }
            }

            // One save persists every activity record created against db in the loop above.
            await db.SaveChangesAsync();

            // The index map is rebuilt from result with the same IndexOnPanel filter, so it
            // matches what was sent in updated.
            return new OkObjectResult(new
            OverrideUnmanagedDoorResponse(request.OverrideType, request.TimeZoneMode, result.ToDictionary(a => a.Key, a => a.Value.Where(e=>e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel.Value).ToList())));
        }
    }
}
